using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PluginInstallerWinForms.Tests
{
    /// <summary>
    /// Runs the real MainForm as Program.Main does, in folders that stand in for the Windows folders
    /// that settings.xml names. Clicks Install and answers every dialog. The keys it removes are in
    /// Mono's registry, kept in files.
    /// </summary>
    public class Harness : IDisposable
    {
        public static readonly string Root = "/tmp/installer-tests";
        public static readonly string ProgramFiles = Path.Combine(Root, "ProgramFiles");
        public static readonly string CommonProgramFiles = Path.Combine(Root, "CommonProgramFiles");
        public static readonly string AppData = Path.Combine(Root, "AppData");
        public static readonly string Extensions = Path.Combine(CommonProgramFiles, "Adobe/CEP/extensions/com.example.samplepanel");
        public static readonly string Log = Path.Combine(Root, "SamplePanelInstaller.log");

        public List<string> Dialogs = new List<string>();

        // Mono's WinForms posts the workers' events to the first thread that showed a form, so
        // every run shares one thread.
        private static readonly BlockingCollection<Action> UiThread = StartUiThread();

        private static BlockingCollection<Action> StartUiThread()
        {
            var queue = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                foreach (var run in queue.GetConsumingEnumerable())
                {
                    run();
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return queue;
        }

        public Harness()
        {
            Dispose();
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("ProgramFiles", ProgramFiles);
            Environment.SetEnvironmentVariable("CommonProgramFiles", CommonProgramFiles);
            Environment.SetEnvironmentVariable("APPDATA", AppData);
            Environment.SetEnvironmentVariable("TEMP", Root);
            // Entries of settings.xml are kept in a static list; each run loads them anew.
            ((IList)typeof(MainForm).GetField("AppDataFolders", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }

        public void Dispose()
        {
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Adobe", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Adobe", false);
        }

        /// <summary>
        /// Makes a host install: the host's executable in the folder, and its folder in AppData.
        /// </summary>
        public static string Host(string folder)
        {
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(Path.Combine(AppData, "Adobe"));
            File.WriteAllText(Path.Combine(folder, "Photoshop.exe"), "host");
            return folder;
        }

        /// <summary>
        /// Shows the form, calls atStart, then clicks Install whenever it is shown, at most clicks
        /// times, calling beforeClick with the click's number first. Returns the log of the run.
        /// </summary>
        public string Run(int clicks = 1, DialogResult answer = DialogResult.Yes, Action<MainForm> atStart = null, Action<int> beforeClick = null)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            UiThread.Add(() =>
            {
                try
                {
                    var form = new MainForm();
                    var install = form.Controls["picInstall"];
                    int clicked = 0;
                    var timer = new System.Windows.Forms.Timer { Interval = 200 };
                    var deadline = DateTime.Now.AddSeconds(60);
                    timer.Tick += (s, e) =>
                    {
                        var dialogs = Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible).ToList();
                        foreach (var dialog in dialogs)
                        {
                            Dialogs.Add(string.Join("\n", dialog.Controls.Cast<Control>().Select(c => c.Text)));
                            dialog.DialogResult = answer;
                            dialog.Close();
                        }
                        if (dialogs.Any() || !install.Visible)
                        {
                            if (DateTime.Now > deadline) form.Close();
                            return;
                        }
                        if (clicked == 0) atStart?.Invoke(form);
                        if (clicked == clicks)
                        {
                            form.Close();
                            return;
                        }
                        beforeClick?.Invoke(++clicked);
                        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(install, new object[] { EventArgs.Empty });
                    };
                    timer.Start();
                    Application.Run(form);
                    timer.Dispose();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                done.Set();
            });
            if (!done.Wait(TimeSpan.FromSeconds(90)))
            {
                throw new TimeoutException("The installer did not close.");
            }
            if (error != null)
            {
                throw new Exception("The installer failed.", error);
            }
            return File.Exists(Log) ? File.ReadAllText(Log) : "";
        }
    }
}
