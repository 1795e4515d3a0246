/*
 * Unpacks a SharpZipLib archive by streaming each entry into a file under the destination folder.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace PluginInstallerWinForms
{
    public static class ZipFileExtensions
    {
        /// <summary>
        /// Writes every entry under the folder, making its folders and overwriting files.
        /// </summary>
        public static void ExtractToDirectory(this ZipFile zipFile, string destinationDirectoryName)
        {
            foreach (ZipEntry entry in zipFile)
            {
                string path = Path.Combine(destinationDirectoryName, entry.Name);
                if (entry.IsDirectory)
                {
                    Directory.CreateDirectory(path);
                    continue;
                }

                // A file entry may come before its folder's entry, or with none, so each file's
                // parent is created first; CreateDirectory does nothing when the folder already
                // exists.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var input = zipFile.GetInputStream(entry))
                using (var output = File.Create(path))
                {
                    input.CopyTo(output);
                }
            }
        }
    }
}
