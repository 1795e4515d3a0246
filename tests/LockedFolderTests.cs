using System.IO;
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
                var held = Path.Combine(plugin, "held.txt");
                var leftover = Directory.CreateDirectory(Path.Combine(Harness.AppData, "SamplePanel")).FullName;
                var lockStream = new FileStream(held, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                bool keptWhileHeld = false;

                var log = harness.Run(clicks: 2, beforeClick: click =>
                {
                    if (click == 2)
                    {
                        keptWhileHeld = File.Exists(held) && Directory.Exists(leftover) && !Directory.Exists(Harness.Extensions);
                        lockStream.Dispose();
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
