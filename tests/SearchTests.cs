/*
 * Checks how the installer finds host installs: in the configured Program Files folder, through
 * HKLM values or keys, from the drive root when a registered path is gone, within a depth limit,
 * and only for matching version names. Installed gives the path of the file that one install puts
 * beside a host.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace PluginInstallerWinForms.Tests
{
    public class SearchTests
    {
        private static string Installed(string host)
        {
            return Path.Combine(host, "Plug-ins/SamplePanel/SamplePanel.txt");
        }

        [Fact]
        public void FindsHostsInConfiguredFolderAndThroughRegistryAndInstallsIntoEach()
        {
            using (var harness = new Harness())
            {
                var inFolder = Harness.Host(Path.Combine(Harness.ProgramFiles, "Adobe/Adobe Photoshop 2024"));
                var inRegistry = Harness.Host(Path.Combine(Harness.Root, "Apps/Adobe Photoshop 2025"));
                // This host lies outside Program Files, so only the registry value can lead the
                // installer to it.
                using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Adobe\Photoshop\190.0"))
                {
                    key.SetValue("ApplicationPath", inRegistry);
                }

                var log = harness.Run();

                Assert.True(File.Exists(Installed(inFolder)));
                Assert.True(File.Exists(Installed(inRegistry)));
                Assert.Contains("Installation Completed", log);
            }
        }

        [Fact]
        public void NothingFoundShowsCantFindWithSupportAddress()
        {
            using (var harness = new Harness())
            {
                // No host is made, so the search finds nothing.
                var log = harness.Run();

                var msg = "Can't find Adobe Photoshop, please install and run installer again. If you need assistance please contact us at:";
                Assert.Contains(msg, log);
                // The dialog's text is its two controls joined by a newline: the message first,
                // then the contact line.
                Assert.Equal(msg + "\nsupport@example.com", Assert.Single(harness.Dialogs));
                Assert.False(Directory.Exists(Harness.Extensions));
            }
        }

        [Fact]
        public void SearchRulesRegistryKeyDefaultValueMissingPathDepthLimitAndVersionDesignator()
        {
            using (var harness = new Harness())
            {
                // A key named like the value, holding the path as its default value; the name's case differs.
                var byKey = Harness.Host(Path.Combine(Harness.Root, "Other/Adobe Photoshop 2026"));
                // Here the path sits in the key's default value rather than in a named value.
                using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Adobe\Photoshop\200.0\applicationpath"))
                {
                    key.SetValue("", byKey);
                }
                // A registered path that is gone: the drive root is searched, down to MaxFolderSearchDeep (4) levels.
                using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Adobe\Photoshop\210.0"))
                {
                    key.SetValue("ApplicationPath", "/gone/Adobe Photoshop 2027");
                }
                var fromRoot = Harness.Host(Path.Combine(Harness.Root, "Photoshop 2023"));
                var adobe = Path.Combine(Harness.ProgramFiles, "Adobe");
                // deepest sits at the last level the search reaches and tooDeep one level below
                // it, so only deepest should get the plugin.
                var deepest = Harness.Host(Path.Combine(adobe, "Photoshop 2021/a/b"));
                var tooDeep = Harness.Host(Path.Combine(adobe, "Photoshop 2022/a/b/c"));
                // A host whose folder name carries another version: the log shows it was found,
                // but nothing is installed into it.
                var otherVersion = Harness.Host(Path.Combine(adobe, "Adobe Photoshop CS6"));

                var log = harness.Run();

                Assert.True(File.Exists(Installed(byKey)));
                Assert.True(File.Exists(Installed(fromRoot)));
                Assert.True(File.Exists(Installed(deepest)));
                Assert.False(Directory.Exists(Path.Combine(tooDeep, "Plug-ins")));
                // Separators are made uniform first, since the log may hold backslashes.
                Assert.Contains("foundedFullName: " + otherVersion, log.Replace('\\', '/'));
                Assert.False(Directory.Exists(Path.Combine(otherVersion, "Plug-ins")));
            }
        }
    }
}
