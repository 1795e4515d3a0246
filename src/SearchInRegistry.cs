namespace PluginInstallerWinForms
{
    /// <summary>
    /// A SearchInRegistry element of settings.xml: the HKLM subkey searched for install paths and
    /// the name of the value, or of the key, that holds one.
    /// </summary>
    public class SearchInRegistry
    {
        public string LocalMachineSubKey { get; set; }
        public string GetValueFromSubKey { get; set; }

        public override string ToString()
        {
            return $"SearchInRegistry: LocalMachineSubKey: {LocalMachineSubKey}, GetValueFromSubKey: {GetValueFromSubKey}";
        }
    }
}
