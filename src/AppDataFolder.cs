namespace PluginInstallerWinForms
{
    /// <summary>
    /// A fixed install target: an AppDataFolder element of settings.xml, or a FileNameToSearch
    /// with a path.
    /// </summary>
    public class AppDataFolder
    {
        public string Path { get; set; }
        public string SrcDir { get; set; }
        public string SrcZipFileName { get; set; }
        public string FolderName { get; set; }
        public string DeleteInPath { get; set; }
        public bool DoNotDeleteFolder { get; set; }
        public bool IsFromFileNameToSearch { get; set; }

        public override string ToString()
        {
            return $"AppDataFolder: Path: {Path}, SrcDir: {SrcDir}, SrcZipFileName: {SrcZipFileName}, FolderName: {FolderName}, DeleteInPath: {DeleteInPath}, DoNotDeleteFolder: {DoNotDeleteFolder}, IsFromFileNameToSearch: {IsFromFileNameToSearch}";
        }
    }
}
