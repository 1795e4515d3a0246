/*
 * Runs the installer end to end through Harness, then checks what lands on disk, in the
 * current-user registry and in the log. It covers installs beside a found host, into a fixed
 * extensions folder and into wildcard targets, the removal of old copies, the debug-mode question,
 * a host that is still running, and which folders are replaced or kept.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace PluginInstallerWinForms.Tests
{
    public class InstallTests
    {
        [Fact]
        public void InstallsIntoFoundHostSharedExtensionsAndWildcardTargetsAndRemovesOldCopies()
        {
            using (var harness = new Harness())
            {
                var host = Harness.Host(Path.Combine(Harness.ProgramFiles, "Adobe/Adobe Photoshop 2024"));
                // A folder named like an earlier plugin version, which the run is expected to
                // remove.
                var oldCopy = Directory.CreateDirectory(Path.Combine(host, "Plug-ins/SamplePanel 1.0")).FullName;
                // Cache exists only so that its parent, SamplePanel under AppData, exists; that
                // parent is what the run must remove.
                var leftover = Directory.CreateDirectory(Path.Combine(Harness.AppData, "SamplePanel/Cache")).FullName;
                var settings2024 = Directory.CreateDirectory(Path.Combine(Harness.AppData, "Adobe/Adobe Photoshop 2024")).FullName;
                // Two folders match the wildcard path, so one entry has to install into each of
                // them.
                var settings2025 = Directory.CreateDirectory(Path.Combine(Harness.AppData, "Adobe/Adobe Photoshop 2025")).FullName;

                var log = harness.Run();

                Assert.True(File.Exists(Path.Combine(host, "Plug-ins/SamplePanel/SamplePanel.txt")));
                Assert.True(File.Exists(Path.Combine(Harness.Extensions, "CSXS/manifest.xml")));
                // The tablet-only entry, under a wildcard path, installs with the tablet stand-in beside the exe.
                Assert.True(File.Exists(Path.Combine(settings2024, "Adobe Photoshop Settings/PSUserConfig.txt")));
                Assert.True(File.Exists(Path.Combine(settings2025, "Adobe Photoshop Settings/PSUserConfig.txt")));
                Assert.DoesNotContain("configuration ignored", log);
                Assert.False(Directory.Exists(oldCopy));
                Assert.False(Directory.Exists(Path.GetDirectoryName(leftover)));
                Assert.Contains("Installation Completed, Sample Panel will be located in Window - Extensions", log);
                // Exactly one dialog is expected here, against two in the debug-mode test, where
                // CSXS keys exist.
                Assert.Single(harness.Dialogs);
            }
        }

        [Fact]
        public void DebugModeYesTurnsOffOnlyCsxsKeysAboveThree()
        {
            using (var harness = new Harness())
            {
                Harness.Host(Path.Combine(Harness.ProgramFiles, "Adobe/Adobe Photoshop 2024"));
                // Both keys start with debug mode on; answering Yes is expected to turn off only
                // CSXS.9 and to leave CSXS.3 at "1".
                foreach (var name in new[] { "CSXS.3", "CSXS.9" })
                {
                    using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Adobe\" + name))
                    {
                        key.SetValue("PlayerDebugMode", "1");
                    }
                }

                var log = harness.Run(answer: DialogResult.Yes);

                Assert.Contains("Debug mode dialog result: Yes", log);
                Assert.Equal("1", Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Adobe\CSXS.3").GetValue("PlayerDebugMode"));
                Assert.Equal("0", Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Adobe\CSXS.9").GetValue("PlayerDebugMode"));
                // The debug-mode question adds one dialog to the single dialog that the first test
                // sees.
                Assert.Equal(2, harness.Dialogs.Count);
            }
        }

        [Fact]
        public void RunningHostAsksForRestart()
        {
            using (var harness = new Harness())
            {
                Harness.Host(Path.Combine(Harness.ProgramFiles, "Adobe/Adobe Photoshop 2024"));
                var fakeHost = Path.Combine(Harness.Root, "Photoshop");
                // A copy of sleep under the host's executable name, kept alive for 60 seconds, so
                // the installer finds the host running.
                File.Copy("/bin/sleep", fakeHost);
                using (var running = Process.Start(fakeHost, "60"))
                {
                    try
                    {
                        var log = harness.Run();

                        Assert.Contains("Please restart Photoshop to load the plugin on next launch.", log);
                        // While the host runs, the log must carry the restart request and not the
                        // completion message.
                        Assert.DoesNotContain("Installation Completed,", log);
                    }
                    finally
                    {
                        // Killed in finally, so a failed assertion does not leave the process
                        // running after the test.
                        running.Kill();
                    }
                }
            }
        }

        [Fact]
        public void InstallRulesDoNotDeleteFolderFolderMadeAnewFixedPathAndDebugModeNo()
        {
            using (var harness = new Harness())
            {
                var host = Harness.Host(Path.Combine(Harness.ProgramFiles, "Adobe/Adobe Photoshop 2024"));
                var plugin = Directory.CreateDirectory(Path.Combine(host, "Plug-ins/SamplePanel")).FullName;
                // old.txt must disappear, because the plugin folder is deleted and made anew.
                File.WriteAllText(Path.Combine(plugin, "old.txt"), "old");
                var settings = Directory.CreateDirectory(Path.Combine(Harness.AppData, "Adobe/Adobe Photoshop 2024/Adobe Photoshop Settings")).FullName;
                // user.txt must survive, because this entry keeps its folder and only adds files
                // to it.
                File.WriteAllText(Path.Combine(settings, "user.txt"), "kept");
                // With debug mode on under CSXS.10, the question appears; answering No must leave
                // the value at "1".
                using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Adobe\CSXS.10"))
                {
                    key.SetValue("PlayerDebugMode", "1");
                }

                harness.Run(answer: DialogResult.No);

                // folder-name is deleted and made anew, unless do-not-delete-folder keeps it.
                Assert.False(File.Exists(Path.Combine(plugin, "old.txt")));
                Assert.True(File.Exists(Path.Combine(plugin, "SamplePanel.txt")));
                Assert.True(File.Exists(Path.Combine(settings, "user.txt")));
                Assert.True(File.Exists(Path.Combine(settings, "PSUserConfig.txt")));
                // An entry with a fixed path installs there, not beside the host.
                Assert.True(Directory.Exists(Harness.Extensions));
                // The fixed-path entry must not also leave a copy beside the host.
                Assert.False(Directory.Exists(Path.Combine(host, "com.example.samplepanel")));
                Assert.Equal("1", Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Adobe\CSXS.10").GetValue("PlayerDebugMode"));
            }
        }
    }
}
