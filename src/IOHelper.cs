using System.IO;

namespace PluginInstallerWinForms
{
    /// <summary>
    /// The file system calls of the installer. Paths come back full, as System.IO gives them.
    /// </summary>
    public static class IOHelper
    {
        public static bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public static DirectoryInfo DirectoryCreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Deletes the folder with everything in it.
        /// </summary>
        public static void DirectoryDelete(string path)
        {
            Directory.Delete(path, true);
        }

        /// <summary>
        /// The pattern comes first and the folder second.
        /// </summary>
        public static string[] DirectoryGetDirectories(string searchPattern, string path)
        {
            return Directory.GetDirectories(path, searchPattern);
        }

        public static string[] DirectoryGetDirectories(string path)
        {
            return Directory.GetDirectories(path);
        }

        public static string[] DirectoryGetFiles(string path, string searchPattern)
        {
            return Directory.GetFiles(path, searchPattern);
        }

        public static string PathCombine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public static string PathGetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public static string PathGetFileNameWithoutExtension(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// False when any file below the folder can't be opened for writing: held open by another
        /// handle, read-only or access denied.
        /// </summary>
        public static bool CheckIsItPossibleToWriteToAllFiles(string path)
        {
            foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                try
                {
                    using (File.Open(file, FileMode.Open, FileAccess.Write, FileShare.None))
                    {
                    }
                }
                catch (IOException)
                {
                    return false;
                }
                catch (System.UnauthorizedAccessException)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
