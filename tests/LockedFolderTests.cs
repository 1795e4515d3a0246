/*
 * Checks that a file held open in the plugin folder stops the install before anything is deleted
 * and that the log names its holder. A second Install click, made after the handles close, must
 * then complete the install.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PluginInstallerWinForms.Tests
{
    public class LockedFolderTests
    {
        [Fact]
        public void HeldFileNamesItsHolderDeletesNothingAndRetryInstalls()
        {
            using (var harness = new Harness())
            {
                var host = Harness.Host(Path.Combine(Harness.ProgramFiles, "Adobe/Adobe Photoshop 2024"));
                var plugin = Directory.CreateDirectory(Path.Combine(host, "Plug-ins/SamplePanel")).FullName;
                // A long name held by many handles gives handle.exe more output than a pipe holds.
                var held = Path.Combine(plugin, new string('h', 200) + ".txt");
                File.WriteAllText(held, "held");
                var leftover = Directory.CreateDirectory(Path.Combine(Harness.AppData, "SamplePanel")).FullName;
                // 300 read handles that share only Read, so opening the file for writing fails,
                // and the long name is repeated once per handle in the holder listing.
                var lockStreams = Enumerable.Range(0, 300).Select(i => File.Open(held, FileMode.Open, FileAccess.Read, FileShare.Read)).ToList();
                bool keptWhileHeld = false;

                var log = harness.Run(clicks: 2, beforeClick: click =>
                {
                    if (click == 2)
                    {
                        // Sampled just before the second click, so it shows the state the first
                        // click left: the held file and the AppData folder still there, and no
                        // extensions folder.
                        keptWhileHeld = File.Exists(held) && Directory.Exists(leftover) && !Directory.Exists(Harness.Extensions);
                        lockStreams.ForEach(stream => stream.Dispose());
                    }
                });

                Assert.Matches(new Regex("Installer requires .+ application to be closed before processing the installation"), log);
                Assert.True(keptWhileHeld);
                Assert.False(File.Exists(held));
                Assert.True(File.Exists(Path.Combine(plugin, "SamplePanel.txt")));
                Assert.Contains("Installation Completed", log);
            }
        }
    }
}
