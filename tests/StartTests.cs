/*
 * Opens the installer without clicking anything, to check what the window shows at start and that
 * the log is written once configuration is read.
 */
using Xunit;

namespace PluginInstallerWinForms.Tests
{
    public class StartTests
    {
        [Fact]
        public void WindowShowsInstallPluginNameFromEmbeddedSettingsAndWritesTheLog()
        {
            using (var harness = new Harness())
            {
                string name = null;
                bool installShown = false;
                // With clicks set to 0, the form closes on the first tick where Install is
                // visible, right after atStart has read the controls.
                var log = harness.Run(clicks: 0, atStart: form =>
                {
                    name = form.Controls["lblName"].Text;
                    installShown = form.Controls["picInstall"].Visible;
                });

                Assert.Equal("Install Sample Panel", name);
                Assert.True(installShown);
                Assert.Contains("End of Configuration.", log);
                Assert.Empty(harness.Dialogs);
            }
        }
    }
}
