/*
 * Tests each job of the launcher's main window from end to end. Each test gets a fresh Launcher
 * with its own temporary folder, signs in by writing the settings files, then drives frmMain's
 * private methods by reflection on the shared UI thread. It checks the window's list and status
 * label, the files written under the folder, and the titles of the modal dialogs the UI thread
 * answered. The helpers reach controls through private field names, so renaming listView or
 * statusTxt in frmMain breaks every test here.
 */
using SYTANOR.Hosted.Client.Service.FileDownloader;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace SYTANOR.Hosted.Client.Tests
{
    /// <summary>
    /// Each job of the launcher, run against the stand-in in stubs/StandIn.
    /// </summary>
    public class LauncherTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own Launcher and folder;
        /// the environment variables and the static running launcher are process-wide, which is why
        /// parallel runs are turned off in Launcher.cs.
        /// </summary>
        private readonly Launcher launcher = new Launcher();

        /// <summary>
        /// Titles come back in list order, so assertions such as Ledger before Order Entry depend
        /// on the order in which the window adds items.
        /// </summary>
        private string[] Listed => ((ListView)launcher.Field("listView")).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

        private string Status => ((Label)launcher.Field("statusTxt")).Text;

        /// <summary>
        /// For example, InFolder("Desktop", "Ledger.lnk") gives Folder/Desktop/Ledger.lnk, the same
        /// desktop that Launcher sets through XDG_DESKTOP_DIR.
        /// </summary>
        private string InFolder(params string[] path) => Path.Combine(new[] { launcher.Folder }.Concat(path).ToArray());

        /// <summary>
        /// The default is the password the tests treat as correct; any other value makes the
        /// gateway refuse the sign-in.
        /// </summary>
        private void Refresh(string password = "alice-secret")
        {
            launcher.SignIn("alice", password);
            // Initialize must run before RefreshApps in the same run, because it loads the
            // settings that SignIn has just written.
            launcher.Run(async () =>
            {
                await launcher.Call("Initialize");
                await launcher.Call("RefreshApps");
            });
        }

        /// <summary>
        /// Must be called inside Launcher.Run, since it touches controls owned by the UI thread and
        /// needs Form to exist; First throws if no listed item has that title.
        /// </summary>
        private void Select(string title)
        {
            launcher.Form.Show();
            ((ListView)launcher.Field("listView")).Items.Cast<ListViewItem>().First(i => i.Text == title).Selected = true;
        }

        [Fact]
        public void Start_TitleNamesTheVersion()
        {
            // An empty run only creates the window, which is enough to read its title.
            launcher.Run(() => Task.CompletedTask);
            var version = FileVersionInfo.GetVersionInfo(typeof(frmMain).Assembly.Location).FileVersion;
            Assert.Equal($"SYTANOR Launcher {version}", launcher.Form.Text);
        }

        [Fact]
        public void FirstStart_AsksForSettings_SavesThem_AndAsksNoMoreOnTheNextStart()
        {
            // Replaces the default Yes answer: it fills in the settings dialog that a first start
            // without saved settings opens, then clicks save.
            launcher.Answer = dialog =>
            {
                dialog.Controls["txtUserName"].Text = "alice@sytanor.test";
                dialog.Controls["txtPassword"].Text = "alice-secret";
                dialog.Controls["txtClientName"].Text = Launcher.ClientName;
                ((Button)dialog.Controls["btnSave"]).PerformClick();
            };
            launcher.Run(() => launcher.Call("Initialize"));
            Assert.Equal(new[] { "Settings" }, launcher.Dialogs);
            Assert.Equal(Launcher.ClientName, launcher.Config.ClientName);

            var cfg = new CitrixConfig();
            Assert.True(cfg.LoadSettings(launcher.Config));
            Assert.Equal(("alice", "sytanor.test", "alice-secret"), (cfg.username, cfg.domain, cfg.password));

            // The second start finds the saved files, so Dialogs must still hold only the first
            // title.
            launcher.Run(() => launcher.Call("Initialize"));
            Assert.Single(launcher.Dialogs);
        }

        [Fact]
        public void Settings_RefuseAnEmptyPassword_AndGiveAUserWithoutDomainTheDefaultOne()
        {
            // The user has no domain in the name field, yet the dialog shows it joined as
            // user@domain; bob, typed without a domain, is later saved with the same default
            // domain.
            var cfg = new CitrixConfig { username = "alice", domain = "sytanor.test", password = "alice-secret", clientName = Launcher.ClientName };
            var config = new LauncherConfig();
            frmSettings settings = null;
            launcher.OnUiThread(() =>
            {
                settings = new frmSettings(cfg, config);
                settings.Show();
                Assert.Equal("alice@sytanor.test", settings.Controls["txtUserName"].Text);
                settings.Controls["txtUserName"].Text = "bob";
                settings.Controls["txtPassword"].Text = "";
                ((Button)settings.Controls["btnSaveRefresh"]).PerformClick();
                // The empty password raises a modal message, which the default answer closes; the
                // form itself stays open with no result and writes no settings file.
                Assert.Equal(new[] { "Settings" }, launcher.Dialogs);
                Assert.Equal(DialogResult.None, settings.DialogResult);
                Assert.False(File.Exists(config.LocalAppFolder("settings.json")));

                settings.Controls["txtPassword"].Text = "bob-secret";
                ((Button)settings.Controls["btnSaveRefresh"]).PerformClick();
                return Task.CompletedTask;
            });
            // With a password set, save-and-refresh closes the form with Retry, which is read
            // after OnUiThread has returned.
            Assert.Equal(DialogResult.Retry, settings.DialogResult);

            var loaded = new CitrixConfig();
            Assert.True(loaded.LoadSettings(launcher.Config));
            Assert.Equal(("bob", "sytanor.test"), (loaded.username, loaded.domain));
        }

        [Fact]
        public void Refresh_ListsTheUsersApps_WithIconsAndTheShortcutsTheyAskFor()
        {
            Refresh();
            Assert.Equal(new[] { "Ledger", "Order Entry" }, Listed);
            Assert.True(File.Exists(InFolder("SYTANOR", "Launcher", "apps.json")));
            Assert.True(File.Exists(InFolder("SYTANOR", "Launcher", "Orders.ico")));
            // Shortcuts are written as plain text lines, so the launch argument can be checked as
            // Arguments=/launch: followed by the app id.
            Assert.Contains("Arguments=/launch:Ledger", File.ReadAllLines(InFolder("Desktop", "Ledger.lnk")));
            Assert.True(File.Exists(InFolder("Ledger.lnk")));
            Assert.False(File.Exists(InFolder("Desktop", "Order Entry.lnk")));

            // Even after a desktop shortcut for Order Entry is requested through the config, the
            // test expects a further refresh to write none.
            launcher.Config.CreateDesktopShortcut("Orders", "Order Entry");
            launcher.Run(() => launcher.Call("RefreshApps"));
            Assert.False(File.Exists(InFolder("Desktop", "Order Entry.lnk")));
        }

        [Fact]
        public void Refresh_WithAWrongPassword_SaysTheGatewayRefused_AndListsNothing()
        {
            Refresh("wrong");
            // The status text must match exactly, and a refused sign-in must leave the list empty.
            Assert.Equal("Unable to authenticate to gateway.", Status);
            Assert.Empty(Listed);
        }

        [Fact]
        public void Start_ListsTheAppsOfAppsJson_AndFetchesAMissingIconAndItsShortcut()
        {
            Refresh();
            // Deleting the icon and the shortcut checks that Initialize, which lists the saved
            // apps.json without refreshing, fetches whatever is missing.
            File.Delete(InFolder("SYTANOR", "Launcher", "Ledger.ico"));
            File.Delete(InFolder("Desktop", "Ledger.lnk"));
            launcher.Run(() => launcher.Call("Initialize"));
            Assert.Equal(new[] { "Ledger", "Order Entry" }, Listed);
            Assert.True(File.Exists(InFolder("SYTANOR", "Launcher", "Ledger.ico")));
            Assert.True(File.Exists(InFolder("Desktop", "Ledger.lnk")));
        }

        [Fact]
        public void Click_DownloadsTheAppsIcaFile_WithThePermissionsAndClientName()
        {
            Refresh();
            launcher.Run(async () =>
            {
                Select("Order Entry");
                var list = (ListView)launcher.Field("listView");
                // The click handler is invoked directly; it disables the list while the download
                // runs, so the loop waits until the list is enabled again before the .ica file is
                // read.
                await launcher.Call("listView_MouseClick", list, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                while (!list.Enabled)
                {
                    await Task.Delay(100);
                }
            });
            var ica = File.ReadAllText(InFolder("Orders.ica"));
            // The expected .ica text uses CRLF line endings and carries the client name that
            // SignIn saved.
            Assert.Contains("[WFClient]\r\nClientName=test-client\r\n\r\nCDMAllowed=On\r\n", ica);
            Assert.Contains("[Order Entry]", ica);
        }

        [Fact]
        public void LaunchArgument_StartsTheLauncher_AndLaunchesThatApp_OrSaysOnceWhyNot_AndFreesTheList()
        {
            Refresh();
            var exe = typeof(frmMain).Assembly.Location;
            // Runs the built launcher in its own mono process on the same data folder; this UI
            // thread cannot answer its dialogs, so the process is killed once Ledger.ica holds a
            // ClientName line, or after one minute.
            var start = new ProcessStartInfo("mono", $"\"{exe}\" /launch:Ledger") { UseShellExecute = false, WorkingDirectory = launcher.Folder };
            start.EnvironmentVariables["XDG_DATA_HOME"] = launcher.Folder;
            using (var process = Process.Start(start))
            {
                var deadline = DateTime.Now.AddMinutes(1);
                while (!(File.Exists(InFolder("Ledger.ica")) && File.ReadAllText(InFolder("Ledger.ica")).Contains("ClientName=")) && DateTime.Now < deadline)
                {
                    System.Threading.Thread.Sleep(200);
                }
                process.Kill();
            }
            Assert.Contains("ClientName=test-client", File.ReadAllText(InFolder("Ledger.ica")));

            // With a wrong password, setting launchId and calling the Shown handler takes the same
            // path in-process; both a known app and an unknown one must give exactly one Error
            // Launching dialog and leave the list enabled.
            launcher.SignIn("alice", "wrong");
            foreach (var id in new[] { "Ledger", "Payroll" })
            {
                launcher.Dialogs.Clear();
                launcher.Run(async () =>
                {
                    launcher.SetField("launchId", id);
                    await launcher.Call("frmMain_Shown", null, EventArgs.Empty);
                    while (launcher.Dialogs.Count == 0)
                    {
                        await Task.Delay(100);
                    }
                    // The extra half second gives a second dialog time to appear, and the
                    // assertion would then catch it.
                    await Task.Delay(500);
                });
                Assert.Equal(new[] { "Error Launching" }, launcher.Dialogs);
                Assert.True(((ListView)launcher.Field("listView")).Enabled);
            }
        }

        [Fact]
        public void ListMenu_MakesDesktopAndStartMenuShortcutsThatLaunchTheApp()
        {
            Refresh();
            launcher.Run(() =>
            {
                Select("Order Entry");
                launcher.Call("createDesktopShortcutToolStripMenuItem_Click", null, EventArgs.Empty);
                return launcher.Call("createStartmenuShortcutToolStripMenuItem_Click", null, EventArgs.Empty);
            });
            // Both shortcuts must point at the launcher assembly, pass the app id and use the icon
            // kept in the launcher's data folder.
            var expected = new[] { $"TargetPath={typeof(frmMain).Assembly.Location}", "Arguments=/launch:Orders", $"IconLocation={InFolder("SYTANOR", "Launcher", "Orders.ico")}" };
            Assert.Equal(expected, File.ReadAllLines(InFolder("Desktop", "Order Entry.lnk")));
            Assert.Equal(expected, File.ReadAllLines(InFolder("Order Entry.lnk")));
        }

        [Fact]
        public void CheckForUpdates_OnAnOlderVersion_DownloadsAndStartsTheInstaller_AndCloses()
        {
            launcher.SignIn("alice", "alice-secret");
            var installer = Path.Combine(launcher.Config.TempFolder(), "SYTANORLauncherSetup.exe");
            // Deleting the installer first means that finding it afterwards proves this run
            // downloaded it.
            File.Delete(installer);
            launcher.Run(async () =>
            {
                await launcher.Call("Initialize");
                // Forcing an old version makes the check find a newer one; the default Yes answers
                // Update Available, and the window then closes itself, which the loop waits for.
                launcher.SetField("currentVersion", "1.0.0.0");
                await launcher.Call("CheckForUpdate");
                while (!launcher.Form.IsDisposed)
                {
                    await Task.Delay(100);
                }
            });
            Assert.Equal(new[] { "Update Available" }, launcher.Dialogs);
            Assert.True(File.Exists(installer));
            Assert.True(launcher.Config.UpdateCheckPrompt);
        }

        [Fact]
        public void CheckForUpdates_OnTheNewestVersionSaysSo_AndOnAnUnknownOneStopsAsking()
        {
            launcher.SignIn("alice", "alice-secret", updateCheckPrompt: true);
            foreach (var version in new[] { "1.1.0.0", "9.9.9.9" })
            {
                launcher.Run(async () =>
                {
                    await launcher.Call("Initialize");
                    launcher.SetField("currentVersion", version);
                    await launcher.Call("CheckForUpdate");
                });
                Assert.False(launcher.Config.UpdateCheckPrompt);
            }
            Assert.Equal(new[] { "Unable to check for updates" }, launcher.Dialogs);
        }

        [Fact]
        public async Task CallersApi_VersionPropertiesAndAppLookup()
        {
            var productId = Guid.Parse("E9D8E00D-825A-483E-B8CE-D5BC4187C2E4");
            using (var api = new SytanorAPI("https://api.sytanor.test:5443/ac", "alice@sytanor.test", "alice-secret", Launcher.ClientName))
            {
                // A known version and property give the value; an unknown property fails; an
                // unknown version fails with a fixed message.
                Assert.Equal("support@sytanor.test", (await api.GetVersionProperty(productId, "1.0.0.0", "SupportContact")).ReturnObject.Value);
                Assert.True((await api.GetVersionProperty(productId, "1.0.0.0", "Missing")).Failed);
                Assert.Equal("Unable to locate current version.", (await api.GetVersionProperty(productId, "9.9.9.9", "SupportContact")).Message);
            }

            Refresh();
            var apps = (AppResourceList)launcher.Field("apps");
            // Lookup works with either the id or the title and returns null when the app is not
            // listed.
            Assert.Equal("Orders", apps.GetCitrixAppByIDOrTitle("Order Entry").id);
            Assert.Equal("Order Entry", apps.GetCitrixAppByIDOrTitle("Orders").title);
            Assert.Null(apps.GetCitrixAppByIDOrTitle("Payroll"));
        }

        [Fact]
        public async Task FileDownloader_FailsForAMissingFileOrAddress()
        {
            using (var downloader = new FileDownloader())
            {
                // Failures come back as result objects rather than exceptions: a missing file
                // gives an HTTP NotFound message, and a null or unresolvable address is also
                // marked as failed.
                var missing = await downloader.DownloadFile("https://api.sytanor.test:5443/files/missing.exe", launcher.Folder);
                Assert.True(missing.Failed);
                Assert.StartsWith("HTTP Error: NotFound", missing.Message);
                Assert.True((await downloader.DownloadFile(null, launcher.Folder)).Failed);
                Assert.True((await downloader.DownloadFile("https://unknown.sytanor.test:5443/x.exe", launcher.Folder)).Failed);
            }
        }
    }
}
