// Stand-in for handle.exe, the Windows tool that lists the processes holding files open. The real
// tool is not to be had here; this one does the same work on Linux through /proc.
//
// Usage: handle.exe "<folder>" [/accepteula]
// Prints one line for each file open at or under the folder, in the form that the installer's
// CheckBlockingProcess reads: "<process name> pid: <pid> type: File <fd>: <path>".
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Handle
{
    static class Program
    {
        [DllImport("libc", SetLastError = true)]
        static extern IntPtr readlink(string path, byte[] buffer, IntPtr size);

        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: handle.exe \"<folder>\" [/accepteula]");
                return 1;
            }

            // The folder may come with Windows separators; /proc gives Unix paths.
            string folder = Normalize(args[0]);
            int self = System.Diagnostics.Process.GetCurrentProcess().Id;

            foreach (var procDir in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(procDir), out pid) || pid == self)
                {
                    continue;
                }

                string[] fds;
                string name;
                try
                {
                    fds = Directory.GetFiles(procDir + "/fd");
                    name = File.ReadAllText(procDir + "/comm").Trim();
                }
                catch (Exception)
                {
                    continue;
                }

                foreach (var fd in fds)
                {
                    string target = ReadLink(fd);
                    if (target != null && (target == folder || target.StartsWith(folder + "/")))
                    {
                        Console.WriteLine($"{name} pid: {pid} type: File {int.Parse(Path.GetFileName(fd)):X}: {target}");
                    }
                }
            }

            return 0;
        }

        static string Normalize(string path)
        {
            return Regex.Replace(path.Replace('\\', '/'), "/+", "/").TrimEnd('/');
        }

        static string ReadLink(string path)
        {
            var buffer = new byte[4096];
            long length = readlink(path, buffer, (IntPtr)buffer.Length).ToInt64();
            return length <= 0 ? null : Encoding.UTF8.GetString(buffer, 0, (int)length);
        }
    }
}
