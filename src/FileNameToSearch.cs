/*
 * Holds one host-search entry of settings.xml as plain settable properties that the installer
 * fills and reads, with no checks or defaults beyond the language's, so any element left out stays
 * null or false.
 */
namespace PluginInstallerWinForms
{
    /// <summary>
    /// One FileNameToSearch element of settings.xml: the host file to look for and what to
    /// install beside it.
    /// </summary>
    public class FileNameToSearch
    {
        public string FileName { get; set; }
        public string Path { get; set; }
        public string PathCombine { get; set; }
        public string SrcDir { get; set; }
        public string SrcZipFileName { get; set; }
        public string FolderName { get; set; }
        public string VersionDesignator { get; set; }
        public string DeleteInPath { get; set; }
        public bool DoNotDeleteFolder { get; set; }
        public bool ShowDialog { get; set; }

        public override string ToString()
        {
            // Lists every property on one line, booleans as True or False, so a single log line
            // shows the whole entry as it was read.
            return $"FileNameToSearch: FileName: {FileName}, Path: {Path}, PathCombine: {PathCombine}, SrcDir: {SrcDir}, SrcZipFileName: {SrcZipFileName}, FolderName: {FolderName}, VersionDesignator: {VersionDesignator}, DeleteInPath: {DeleteInPath}, DoNotDeleteFolder: {DoNotDeleteFolder}, ShowDialog: {ShowDialog}";
        }
    }
}
