/*
 * Runs the launcher's main window. At startup it loads launcher settings from the local app
 * folder, opening the settings dialog when they are missing or unusable, and builds the icon list
 * from a cached apps.json. It may then run an update check, and if started with /launch:<id> it
 * launches that app and closes itself. Refreshing and launching both build a CitrixRequest and run
 * its login and discovery steps in a fixed order, where any failing step sets a status message,
 * re-enables the menu and stops the chain. The methods share config, cfg, the static apps list,
 * loginOk and requiredUpdate, and WriteDebug logs to the debug pane only when /debug was passed.
 */
using Newtonsoft.Json;
using SYTANOR.Core.Cryptography;
using SYTANOR.Hosted.Client.Service.FileDownloader;
using SYTANOR.Hosted.Client.Service.FileDownloader.Models;
using SYTANOR.Hosted.Client.Service.SytanorAPI;
using SYTANOR.Hosted.Client.Service.SytanorAPI.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SYTANOR.Hosted.Client
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Set only by GetSettings after settings.json loads successfully. Both update checks match
        /// a regex against it to add a domain to a bare username, and pass it to the API client.
        /// </summary>
        private string apiUrl;
        /// <summary>
        /// Static, so every instance of the form sees the same list. GetApps replaces it from
        /// apps.json and RefreshApps replaces it from the server response; the click handlers find
        /// apps in it by list item name.
        /// </summary>
        private static AppResourceList apps = new AppResourceList();
        /// <summary>
        /// Fixed product identifier sent with every update check.
        /// </summary>
        private Guid productId = Guid.Parse("E9D8E00D-825A-483E-B8CE-D5BC4187C2E4");
        /// <summary>
        /// Four-part file version filled in by LoadVersionNumber. It is compared as a plain string
        /// with the server's version, so any textual difference counts as an available update.
        /// </summary>
        private string currentVersion = string.Empty;
        /// <summary>
        /// Replaced as a whole each time settings.json is read; cfg is then reloaded from the new
        /// instance through LoadSettings.
        /// </summary>
        private LauncherConfig config = new LauncherConfig();
        /// <summary>
        /// Passed to every CitrixRequest and to the settings dialog. Its ValidCredentials,
        /// username, password and clientName gate and feed the update checks.
        /// </summary>
        private CitrixConfig cfg = new CitrixConfig();
        public string[] args;
        private bool debugMode;
        /// <summary>
        /// Empty unless a /launch: argument supplied an id; frmMain_Shown auto-launches only when
        /// it is non-empty.
        /// </summary>
        private string launchId = "";
        /// <summary>
        /// Set when an enforced install date has passed, which stops frmMain_Shown from
        /// auto-launching an app.
        /// </summary>
        private bool requiredUpdate;
        /// <summary>
        /// Written only by DoLogin, reset to false at its start and set true after the last step.
        /// Callers read it after awaiting DoLogin to decide whether to continue.
        /// </summary>
        private bool loginOk;
        private readonly Font itemFont = new Font("Segoe UI", 14);

        /// <summary>
        /// Chooses the text colour in WriteDebug. Heading also puts a blank line before the entry
        /// when the pane already has text.
        /// </summary>
        private enum DebugLevel
        {
            Info,
            Success,
            Warning,
            Heading
        }

        /// <summary>
        /// InitializeComponent must run first, because LoadVersionNumber appends to the Text that
        /// the designer code sets.
        /// </summary>
        public frmMain()
        {
            InitializeComponent();
            LoadVersionNumber();
            args = Environment.GetCommandLineArgs();
            // The /debug switch is matched case-insensitively anywhere in the arguments, including
            // the executable path at index 0.
            debugMode = args.Contains("/debug", StringComparer.OrdinalIgnoreCase);

            foreach (string arg in args)
            {
                // Each /launch: argument overwrites launchId, so the last one wins. For
                // "/LAUNCH:abc", splitting on ":" gives ["/LAUNCH","abc"] and launchId becomes
                // "abc". A bare "/launch:" gives a single part and leaves launchId unchanged. An
                // id such as "a:b" splits into three parts and keeps only "a".
                if (Regex.IsMatch(arg, "^/launch:", RegexOptions.IgnoreCase))
                {
                    var split = arg.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                    if (split.Length > 1)
                    {
                        launchId = split[1];
                    }
                }
            }
        }

        private void LoadVersionNumber()
        {
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            currentVersion = fvi.FileMajorPart.ToString() + "." + fvi.FileMinorPart.ToString() + "." + fvi.FileBuildPart.ToString() + "." + fvi.FilePrivatePart.ToString();
            Text += " " + currentVersion;
        }

        /// <summary>
        /// Loads settings.json into config and cfg, and picks apiUrl. When the file is missing or
        /// cfg rejects it, this opens the settings dialog. An OK or Retry result there calls this
        /// method again, so the reload happens inside that nested call. Exceptions are only logged,
        /// so the caller always goes on to GetApps.
        /// </summary>
        private async Task GetSettings()
        {
            try
            {
                WriteDebug("Getting Settings:", DebugLevel.Heading);
                WriteDebug($"Checking for directory: {config.LocalAppFolder()}", DebugLevel.Info);
                // The folder is created before any read, so later writes such as apps.json and
                // icon files have somewhere to go.
                if (!Directory.Exists(config.LocalAppFolder()))
                {
                    Directory.CreateDirectory(config.LocalAppFolder());
                    WriteDebug("Directory does not exist. Creating directory.", DebugLevel.Success);
                }
                else
                {
                    WriteDebug("Directory Exists.", DebugLevel.Success);
                }

                WriteDebug("Checking for settings.json.", DebugLevel.Info);
                if (File.Exists(config.LocalAppFolder("settings.json")))
                {
                    WriteDebug("Settings.json was found. Loading config.", DebugLevel.Info);
                    config = JsonConvert.DeserializeObject<LauncherConfig>(File.ReadAllText(config.LocalAppFolder("settings.json")));

                    // When cfg rejects the loaded config, this returns straight after the dialog.
                    // apiUrl is then set only if the nested GetSettings run from the dialog
                    // succeeds.
                    if (!cfg.LoadSettings(config))
                    {
                        WriteDebug("Unable to load settings.json. Prompting for setup.", DebugLevel.Warning);
                        await ViewSettings();
                        return;
                    }

                    WriteDebug("Settings.json loaded into memory.", DebugLevel.Success);

                    // UseDevAPI takes priority over any configured APIURL. A null APIURL selects
                    // the default address. Any other value gets "/ac" appended, so a value X
                    // becomes X/ac.
                    if (config.UseDevAPI)
                    {
                        apiUrl = "https://devapi.retailvendor.example/ac";
                    }
                    else if (config.APIURL == null)
                    {
                        apiUrl = "https://api.laundryportal.example/ac";
                    }
                    else
                    {
                        apiUrl = $"{config.APIURL}/ac";
                    }
                }
                else
                {
                    WriteDebug("Settings.json not found. Prompting for setup.", DebugLevel.Warning);
                    await ViewSettings();
                    // The file is checked again because the user may have closed the dialog
                    // without saving. This branch never sets apiUrl itself.
                    if (File.Exists(config.LocalAppFolder("settings.json")))
                    {
                        WriteDebug("Loading new settings.json into memory.", DebugLevel.Info);
                        config = JsonConvert.DeserializeObject<LauncherConfig>(File.ReadAllText(config.LocalAppFolder("settings.json")));

                        if (cfg.LoadSettings(config))
                        {
                            WriteDebug("New settings.json loaded into memory.", DebugLevel.Success);
                        }
                        else
                        {
                            WriteDebug("Unable to load new settings.json into memory.", DebugLevel.Warning);
                        }
                    }
                    else
                    {
                        WriteDebug("Settings.json does not exist. Disabling refresh.", DebugLevel.Warning);
                        // Without settings there is nothing to log in with, so Refresh is disabled
                        // until a later settings save reloads them.
                        refreshToolStripMenuItem1.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteDebug($"Unable to load settings.json: {ex.Message}", DebugLevel.Warning);
            }
        }

        /// <summary>
        /// Keeps the menu disabled while settings and the app list load, then clears the status. It
        /// is run at startup and again by RefreshApps to rebuild the window from the files on disk.
        /// </summary>
        public async Task Initialize()
        {
            try
            {
                WriteDebug("Initialization:", DebugLevel.Heading);
                UpdateStatus("Loading...");
                menuStrip1.Enabled = false;

                WriteDebug("Begin loading settings.", DebugLevel.Info);
                await GetSettings();

                WriteDebug("Checking for apps.json.", DebugLevel.Info);
                // Runs after GetSettings because GetApps reads config and may log in with cfg to
                // fetch missing icons.
                await GetApps();

                UpdateStatus();
                menuStrip1.Enabled = true;
            }
            catch (Exception ex)
            {
                WriteDebug($"Unknown error during initialization: {ex.Message}\nStackTrace: {ex.StackTrace}", DebugLevel.Warning);
            }
        }

        /// <summary>
        /// Does nothing when apps.json is absent, so the existing list stays as it is. Otherwise it
        /// rebuilds the list and the image list from the file. Icons are cached in the local app
        /// folder as &lt;id&gt;.ico, and any that are missing are fetched first so they can be
        /// added in the same pass.
        /// </summary>
        private async Task GetApps()
        {
            if (File.Exists(config.LocalAppFolder("apps.json")))
            {
                WriteDebug("Apps.json found, loading into memory.", DebugLevel.Info);
                apps = JsonConvert.DeserializeObject<AppResourceList>(File.ReadAllText(config.LocalAppFolder("apps.json")));

                WriteDebug("Clearing existing list items.", DebugLevel.Success);
                listView.Items.Clear();
                images.Images.Clear();

                // Null propagation makes missingImages null when the file has no resource list,
                // and the Any() == true test then skips the download.
                var missingImages = apps?.resources?.resource?.Where(p => !File.Exists(config.LocalAppFolder($"{p.id}.ico"))).ToList();
                if (missingImages?.Any() == true)
                {
                    await LoadImages(missingImages);
                }

                // The empty-list fallback turns a null resource list into zero items instead of an
                // exception.
                foreach (App app in apps?.resources?.resource ?? new List<App>())
                {
                    WriteDebug($"Loading app: {app.id}", DebugLevel.Info);
                    if (File.Exists(config.LocalAppFolder($"{app.id}.ico")))
                    {
                        // Disposing the source image after taking the 64x64 thumbnail, which
                        // matches images.ImageSize, releases the file that Image.FromFile keeps
                        // open.
                        using (Image image = Image.FromFile(config.LocalAppFolder($"{app.id}.ico")))
                        {
                            images.Images.Add($"{app.id}.ico", image.GetThumbnailImage(64, 64, null, IntPtr.Zero));
                        }
                    }

                    // Name holds the app id, which the click handlers use to find the app again.
                    // ImageKey is set even when no icon was loaded.
                    listView.Items.Add(new ListViewItem()
                    {
                        Text = app.title,
                        Name = app.id,
                        ToolTipText = app.summary,
                        Font = itemFont,
                        ImageKey = $"{app.id}.ico",
                    });
                    WriteDebug("App loaded.", DebugLevel.Success);
                }

                WriteDebug("All apps are loaded into memory.", DebugLevel.Success);
            }
        }

        /// <summary>
        /// Logs in once and fetches each missing icon in turn, then creates any missing shortcuts
        /// for those same apps. When login fails it returns early; DoLogin has already shown the
        /// error and re-enabled the menu.
        /// </summary>
        private async Task LoadImages(List<App> missingImages)
        {
            try
            {
                WriteDebug("Refresh app's icons initiated.", DebugLevel.Heading);
                UpdateStatus("Loading...");
                menuStrip1.Enabled = false;

                // Disposing the request when the block ends ties the whole session to this single
                // icon pass.
                using (CitrixRequest req = new CitrixRequest(cfg))
                {
                    await DoLogin(req);
                    if (!loginOk)
                    {
                        return;
                    }

                    WriteDebug("Retrieving missing image icons for apps.", DebugLevel.Info);
                    UpdateStatus("Getting app icons...");
                    foreach (App app in missingImages)
                    {
                        // Icons are requested one at a time; their results are not checked here,
                        // so GetApps learns what arrived only by testing for the files.
                        await req.GetImage(app);
                    }
                    WriteDebug("Successfully retrieved missing image icons for apps.", DebugLevel.Success);
                    //Loop through the apps once again to create the shortcuts on the users computer.
                    WriteDebug("Creating shortcuts.", DebugLevel.Info);
                    foreach (App app in missingImages)
                    {
                        config.AddMissingShortcuts(app);
                    }

                    UpdateStatus();
                    menuStrip1.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                WriteDebug($"Unknown error during refresh app's icons : {ex.Message}\nStackTrace: {ex.StackTrace}", DebugLevel.Warning);
            }
        }

        /// <summary>
        /// Runs the eight login and discovery steps on req in this fixed order. The first step to
        /// return false sets a matching status message, re-enables the menu and stops the chain,
        /// leaving loginOk false. Only after the final session-token step succeeds is loginOk set
        /// true. On success the status is left as "Creating a session...", and the caller is
        /// expected to replace it.
        /// </summary>
        private async Task DoLogin(CitrixRequest req)
        {
            // Cleared first so that a success from an earlier call does not carry over to this
            // request.
            loginOk = false;
            WriteDebug("Logging in to NetScaler.", DebugLevel.Info);
            UpdateStatus("Authenticating...");
            if (!await req.LoginToNetScaler())
            {
                WriteDebug("Failed logging in to NetScaler. Aborting.", DebugLevel.Warning);
                UpdateStatus("Unable to authenticate to gateway.");
                menuStrip1.Enabled = true;
                return;
            }
            WriteDebug("Successfully logged in to NetScaler.", DebugLevel.Success);

            WriteDebug("Retrieving Citrix accounts", DebugLevel.Success);
            UpdateStatus("Discovering Citrix accounts...");
            if (!await req.DiscoverStore())
            {
                WriteDebug("Failed retrieving Citrix store name. Aborting.", DebugLevel.Warning);
                UpdateStatus("Unable to discover Citrix store name.");
                menuStrip1.Enabled = true;
                return;
            }
            WriteDebug("Discovering endpoints...", DebugLevel.Success);
            UpdateStatus("Discovering endpoints...");
            if (!await req.DiscoverEndPoints())
            {
                WriteDebug("Failed retrieving resource endpoints. Aborting.", DebugLevel.Warning);
                UpdateStatus("Unable to discover resource endponts.");
                menuStrip1.Enabled = true;
                return;
            }
            WriteDebug("Discovering authentication location...", DebugLevel.Success);
            UpdateStatus("Discovering server information...");
            if (!await req.DiscoverAuthLocation())
            {
                WriteDebug("Failed retrieving authentication location. Aborting.", DebugLevel.Warning);
                UpdateStatus("Unable to discover server information.");
                menuStrip1.Enabled = true;
                return;
            }
            WriteDebug("Discovering resources...", DebugLevel.Success);
            UpdateStatus("Discovering resources...");
            if (!await req.DiscoverResourceURL())
            {
                WriteDebug("Failed retrieving resource URL. Aborting.", DebugLevel.Warning);
                UpdateStatus("Unable to discover resources.");
                menuStrip1.Enabled = true;
                return;
            }

            WriteDebug("Retrieving realm ID", DebugLevel.Info);
            UpdateStatus("Discovering server info...");
            if (!await req.DiscoverRealm())
            {
                WriteDebug("Failed to retrieve realm ID. Aborting.", DebugLevel.Warning);
                UpdateStatus("Unable to discover server information.");
                menuStrip1.Enabled = true;
                return;
            }

            WriteDebug("Retrieving storefront authentication protocols.", DebugLevel.Info);
            UpdateStatus("Discovering authentication protocols...");
            if (!await req.DiscoverAuthProtocols())
            {
                WriteDebug("Failed retrieving storefront authentication protocols. Aborting.", DebugLevel.Warning);
                UpdateStatus("Unable to discover authentication protocols.");
                menuStrip1.Enabled = true;
                return;
            }
            WriteDebug("Successfully retrieved authentication protocols.", DebugLevel.Success);

            WriteDebug("Logging in to storefront.", DebugLevel.Info);
            UpdateStatus("Authenticating to app...");
            if (!await req.LoginToStorefront())
            {
                WriteDebug("Unable to login to storefront. Aborting.", DebugLevel.Warning);
                UpdateStatus("Unable to authenticate to app.");
                menuStrip1.Enabled = true;
                return;
            }
            WriteDebug("Successfully logged in to storefront.", DebugLevel.Success);

            WriteDebug("Creating a storefront session token.", DebugLevel.Info);
            UpdateStatus("Creating a session...");
            if (!await req.GetToken())
            {
                WriteDebug("Unable to create session token. Aborting.", DebugLevel.Warning);
                UpdateStatus("Unable to create a session.");
                menuStrip1.Enabled = true;
                return;
            }
            WriteDebug("Successfully created storefront session token.", DebugLevel.Success);
            loginOk = true;
        }

        /// <summary>
        /// Wipes the local cache and shortcuts, logs in, downloads the user's app list and icons,
        /// rebuilds the window through Initialize, and recreates shortcuts according to each app's
        /// flags. Each failure after login stops the refresh with a status message. All exceptions
        /// are only logged.
        /// </summary>
        private async Task RefreshApps()
        {
            try
            {
                WriteDebug("Refresh apps initiated.", DebugLevel.Heading);
                UpdateStatus("Clearing existing apps...");
                // Clear also removes columns and groups, not just the items.
                listView.Clear();
                images.Images.Clear();

                WriteDebug("Deleting existing cache.", DebugLevel.Info);
                foreach (var img in Directory.GetFiles(config.LocalAppFolder(), "*.png"))
                {
                    File.Delete(img);
                }
                if (File.Exists(config.LocalAppFolder("apps.json")))
                {
                    File.Delete(config.LocalAppFolder("apps.json"));
                }

                // Shortcuts are removed by title using the old list, so this must happen before
                // apps is replaced below.
                WriteDebug("Deleting existing shortcuts.", DebugLevel.Info);
                // The explicit null checks guard the foreach, which would throw on a null
                // collection.
                if (apps != null && apps.resources != null && apps.resources.resource != null)
                {
                    foreach (var app in apps?.resources?.resource)
                    {
                        config.DeleteDesktopShortcut(app.title);
                        config.DeleteStartMenuShortcut(app.title);
                    }
                }

                UpdateStatus("Loading...");
                menuStrip1.Enabled = false;

                using (CitrixRequest req = new CitrixRequest(cfg))
                {
                    await DoLogin(req);

                    if (loginOk)
                    {
                        WriteDebug("Retrieving apps for logged in user.", DebugLevel.Info);
                        UpdateStatus("Getting app resources...");
                        if (!await req.GetResources())
                        {
                            WriteDebug("Unable to retrieve apps. Aborting.", DebugLevel.Warning);
                            UpdateStatus("Unable to get app resources.");
                            menuStrip1.Enabled = true;
                            return;
                        }
                        // apps is replaced before the null check, so a response without resources
                        // leaves an empty list in memory.
                        apps = req.apps;
                        WriteDebug("Successfully retrieved configured apps.", DebugLevel.Success);

                        if (apps?.resources?.resource == null)
                        {
                            WriteDebug("User has no configured apps.", DebugLevel.Warning);
                            UpdateStatus("User has no configured apps.");
                            menuStrip1.Enabled = true;
                            return;
                        }

                        WriteDebug("Retrieving image icons for each app.", DebugLevel.Info);
                        UpdateStatus("Getting app icons...");
                        // Unlike LoadImages, this fetches icons for all apps and aborts the
                        // refresh if any one of them fails.
                        if (!await req.GetImages())
                        {
                            WriteDebug("Unable to retrieve image icons for one or more apps. Aborting.", DebugLevel.Warning);
                            UpdateStatus("Unable to get app icons.");
                            menuStrip1.Enabled = true;
                            return;
                        }
                        WriteDebug("Successfully retrieved image icons for all apps.", DebugLevel.Success);

                        //Load Apps to application window
                        await Initialize();

                        //Loop through the apps once again to create the shortcuts on the users computer.
                        WriteDebug("Creating shortcuts.", DebugLevel.Info);
                        // Runs after Initialize has reloaded apps from disk, so the flags come
                        // from whatever list apps holds at this point.
                        foreach (var app in apps?.resources?.resource)
                        {
                            if (app.showOnDesktop)
                            {
                                config.CreateDesktopShortcut(app.id, app.title);
                            }
                            if (app.showOnStartMenu)
                            {
                                config.CreateStartmenuShortcut(app.id, app.title);
                            }
                        }
                        UpdateStatus();
                        menuStrip1.Enabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteDebug($"Unknown error during refresh apps: {ex.Message}\nStackTrace: {ex.StackTrace}", DebugLevel.Warning);
            }
        }

        /// <summary>
        /// Downloads a fresh .ica launch file for the app and adds client settings to it, then
        /// hands it to the system to start the remote session. Returns true only once Process.Start
        /// has been called. It repeats DoLogin's step chain inline, on a request built with the app
        /// list, because DownloadICA uses the same session.
        /// </summary>
        private async Task<bool> LaunchApp(App app)
        {
            // Stays true on every failure path, so the finally block leaves the last status
            // message visible. It is cleared only after a successful start.
            bool keepStatus = true;
            try
            {
                WriteDebug($"Launching App: {app.id}.", DebugLevel.Heading);
                UpdateStatus($"Starting {app.title}");
                menuStrip1.Enabled = false;

                //Delete ica file, if it exists, before doing anything else.
                WriteDebug($"Deleting {app.id}.ica if it exists already.", DebugLevel.Info);
                // The stale file is deleted first, so the File.Exists check after the download
                // reflects only this launch.
                var icaFile = Path.Combine(config.CitrixAppFolder, $"{app.id}.ica");
                if (File.Exists(icaFile))
                {
                    File.Delete(icaFile);
                }

                WriteDebug("Retrieving new ica launch file.", DebugLevel.Info);
                using (CitrixRequest req = new CitrixRequest(cfg, apps))
                {
                    WriteDebug("Logging in to NetScaler.", DebugLevel.Info);
                    UpdateStatus("Authenticating...");
                    if (!await req.LoginToNetScaler())
                    {
                        WriteDebug("Failed logging in to NetScaler. Aborting.", DebugLevel.Warning);
                        UpdateStatus("Unable to authenticate to gateway.");
                        menuStrip1.Enabled = true;
                        return false;
                    }
                    WriteDebug("Successfully logged in to NetScaler.", DebugLevel.Success);

                    WriteDebug("Retrieving Citrix accounts", DebugLevel.Success);
                    UpdateStatus("Discovering Citrix accounts...");
                    if (!await req.DiscoverStore())
                    {
                        WriteDebug("Failed retrieving Citrix store name. Aborting.", DebugLevel.Warning);
                        UpdateStatus("Unable to discover Citrix store name.");
                        menuStrip1.Enabled = true;
                        return false;
                    }
                    WriteDebug("Discovering endpoints...", DebugLevel.Success);
                    UpdateStatus("Discovering endpoints...");
                    if (!await req.DiscoverEndPoints())
                    {
                        WriteDebug("Failed retrieving resource endpoints. Aborting.", DebugLevel.Warning);
                        UpdateStatus("Unable to discover resource endponts.");
                        menuStrip1.Enabled = true;
                        return false;
                    }
                    WriteDebug("Discovering authentication location...", DebugLevel.Success);
                    UpdateStatus("Discovering server information...");
                    if (!await req.DiscoverAuthLocation())
                    {
                        WriteDebug("Failed retrieving authentication location. Aborting.", DebugLevel.Warning);
                        UpdateStatus("Unable to discover server information.");
                        menuStrip1.Enabled = true;
                        return false;
                    }
                    WriteDebug("Discovering resources...", DebugLevel.Success);
                    UpdateStatus("Discovering resources...");
                    if (!await req.DiscoverResourceURL())
                    {
                        WriteDebug("Failed retrieving resource URL. Aborting.", DebugLevel.Warning);
                        UpdateStatus("Unable to discover resources.");
                        menuStrip1.Enabled = true;
                        return false;
                    }

                    WriteDebug("Retrieving realm ID", DebugLevel.Info);
                    UpdateStatus("Discovering server info...");
                    if (!await req.DiscoverRealm())
                    {
                        WriteDebug("Failed to retrieve realm ID. Aborting.", DebugLevel.Warning);
                        UpdateStatus("Unable to discover server information.");
                        menuStrip1.Enabled = true;
                        return false;
                    }

                    WriteDebug("Retrieving storefront authentication protocols.", DebugLevel.Info);
                    UpdateStatus("Discovering authentication protocols...");
                    if (!await req.DiscoverAuthProtocols())
                    {
                        WriteDebug("Failed retrieving storefront authentication protocols. Aborting.", DebugLevel.Warning);
                        UpdateStatus("Unable to discover authentication protocols.");
                        menuStrip1.Enabled = true;
                        return false;
                    }
                    WriteDebug("Successfully retrieved authentication protocols.", DebugLevel.Success);

                    WriteDebug("Logging in to storefront.", DebugLevel.Info);
                    UpdateStatus("Authenticating to app...");
                    if (!await req.LoginToStorefront())
                    {
                        WriteDebug("Unable to login to storefront. Aborting.", DebugLevel.Warning);
                        UpdateStatus("Unable to authenticate to app.");
                        menuStrip1.Enabled = true;
                        return false;
                    }
                    WriteDebug("Successfully logged in to storefront.", DebugLevel.Success);

                    WriteDebug("Creating a storefront session token.", DebugLevel.Info);
                    UpdateStatus("Creating a session...");
                    if (!await req.GetToken())
                    {
                        WriteDebug("Unable to create session token. Aborting.", DebugLevel.Warning);
                        UpdateStatus("Unable to create a session.");
                        menuStrip1.Enabled = true;
                        return false;
                    }
                    WriteDebug("Successfully created storefront session token.", DebugLevel.Success);

                    //Request the ICA file to launch the app.
                    WriteDebug("Downloading ica launch file.", DebugLevel.Info);
                    UpdateStatus("Downloading config...");
                    if (!await req.DownloadICA(app))
                    {
                        WriteDebug("Unable to download ica launch file. Aborting.", DebugLevel.Warning);
                        UpdateStatus("Unable to download config.");
                        menuStrip1.Enabled = true;
                        return false;
                    }
                    WriteDebug("Successfully downloaded ica launch file.", DebugLevel.Success);
                }

                //Start ica session
                if (File.Exists(icaFile))
                {
                    try
                    {
                        WriteDebug("Adding drive and device permissions to ica file.", DebugLevel.Info);
                        UpdateStatus("Setting permissions.");
                        // Every "[WFClient]" header is replaced with itself followed by six
                        // permission lines. A file with no such header is written back unchanged.
                        File.WriteAllText(icaFile, File.ReadAllText(icaFile).Replace("[WFClient]", "[WFClient]\r\n" +
                            "CDMAllowed=On\r\n" +
                            "PNPDeviceAllowed=On\r\n" +
                            "POSDeviceAllowed=On\r\n" +
                            "ClipboardAllowed=On\r\n" +
                            "CPMAllowed=On\r\n" +
                            "COMAllowed=On\r\n"));
                        // The second pass inserts ClientName directly after the header, so it ends
                        // up above the permission lines added by the first pass.
                        File.WriteAllText(icaFile, File.ReadAllText(icaFile).Replace("[WFClient]", $"[WFClient]\r\nClientName={config.ClientName}\r\n"));

                        //Actually launch our ica file.
                        WriteDebug("Launching ica file.", DebugLevel.Info);
                        UpdateStatus($"Launching {app.title}...");

                        // Opening the .ica file relies on the system handler registered for that
                        // extension.
                        Process.Start(icaFile);
                        keepStatus = false;

                        return true;
                    }
                    catch
                    {
                        WriteDebug("Unknown ica launch failure.", DebugLevel.Warning);
                    }
                }
                else
                {
                    WriteDebug("Unable to locate ica launch file.", DebugLevel.Warning);
                }

                return false;
            }
            catch (Exception ex)
            {
                // This outer catch writes to the console, not to the debug pane.
                Console.WriteLine(ex.Message);
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early returns, so the menu is always
                // re-enabled.
                if (!keepStatus)
                {
                    UpdateStatus();
                }
                menuStrip1.Enabled = true;
            }
        }

        /// <summary>
        /// Shows the settings dialog modally. OK reloads the settings, and Retry reloads them and
        /// then runs a full RefreshApps. Any other result leaves everything unchanged.
        /// </summary>
        private async Task ViewSettings(bool fromInit = false)
        {
            frmSettings frmSetting = new frmSettings(cfg, config);
            frmSetting.ShowDialog();

            if (frmSetting.DialogResult == DialogResult.OK)
            {
                await GetSettings();
            }

            if (frmSetting.DialogResult == DialogResult.Retry)
            {
                await GetSettings();
                await RefreshApps();
            }
        }

        /// <summary>
        /// Safe to call from any thread: off the UI thread it re-invokes itself through Invoke.
        /// Null or empty input blanks the label, and Refresh repaints it at once so progress shows
        /// between awaited steps.
        /// </summary>
        private void UpdateStatus(string s = "")
        {
            if (statusTxt.InvokeRequired)
            {
                UpdateStatusCallback cb = new UpdateStatusCallback(UpdateStatus);
                Invoke(cb, new object[] { s });
            }
            else
            {
                if (string.IsNullOrEmpty(s))
                {
                    s = "";
                }

                statusTxt.Text = s;
                statusTxt.Refresh();
            }
        }

        private delegate void UpdateStatusCallback(string s);

        /// <summary>
        /// Shows the debug pane only in debug mode, then initializes and runs the interactive
        /// update check if a previous run left UpdateCheckPrompt set. With a launch id, and no
        /// required update pending, it looks for that id by exact, case-sensitive match and
        /// launches it.
        /// </summary>
        private async void frmMain_Shown(object sender, EventArgs e)
        {
            txtDebug.Visible = debugMode;

            WriteDebug("Program Launched. Starting initialization.", DebugLevel.Heading);
            await Initialize();

            if (config.UpdateCheckPrompt)
            {
                await CheckForUpdate();
                UpdateStatus();
            }

            // requiredUpdate is set by CheckForUpdate above when an enforced date has passed,
            // which blocks the automatic launch.
            if (!string.IsNullOrEmpty(launchId) && !requiredUpdate)
            {
                // The list is disabled during the search so a click cannot start a second launch
                // at the same time.
                listView.Enabled = false;
                foreach (var app in apps?.resources?.resource ?? new List<App>())
                {
                    if (app.id == launchId)
                    {
                        if (await LaunchApp(app))
                        {
                            // A silent check follows a successful launch; if it finds a newer
                            // version it saves UpdateCheckPrompt, so the next start prompts.
                            await AutomaticCheckForUpdate();
                            UpdateStatus();
                            // Waits five seconds on the UI thread before closing, which blocks the
                            // window during that time.
                            System.Threading.Thread.Sleep(5000);
                            Close();
                            return;
                        }
                        else
                        {
                            MessageBox.Show("Unable to launch application. Please try again.", "Error Launching");
                            listView.Enabled = true;
                            return;
                        }
                    }
                }
                // Reached only when no app id matched, because both outcomes inside the loop
                // return.
                MessageBox.Show("Unable to launch specified application. Application not found.", "Error Launching");
                listView.Enabled = true;
            }
        }

        private async void refreshToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            WriteDebug("Refresh manually initiated.", DebugLevel.Heading);
            await RefreshApps();
        }

        private async void settingsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            await ViewSettings();
        }

        /// <summary>
        /// Left click launches the selected app, looked up by the item's Name, which holds the app
        /// id. The list is disabled until the launch finishes so a second click cannot overlap it.
        /// Right click opens the shortcut menu at the pointer.
        /// </summary>
        private async void listView_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                listView.Enabled = false;
                if (listView.SelectedItems.Count > 0)
                {
                    await LaunchApp(apps.GetCitrixAppByIDOrTitle(listView.SelectedItems[0].Name));
                }

                listView.Enabled = true;
            }
            else if (e.Button == MouseButtons.Right)
            {
                contextMenuStrip1.Show(listView, e.Location);
            }
        }

        /// <summary>
        /// Appends a timestamped, coloured line to the debug pane when debug mode is on, and does
        /// nothing otherwise. Moving the caret to the end and then setting SelectionColor makes the
        /// inserted text take that colour. For a Heading, "Refresh apps initiated." becomes a
        /// purple line preceded by an empty line.
        /// </summary>
        private void WriteDebug(string s, DebugLevel d)
        {
            if (debugMode)
            {
                if (txtDebug.Text.Length > 0)
                {
                    txtDebug.SelectionStart = txtDebug.Text.Length;
                }

                s = $"{DateTime.Now} - {s}\n";

                switch (d)
                {
                    case DebugLevel.Info:
                        txtDebug.SelectionColor = Color.Blue;
                        break;

                    case DebugLevel.Success:
                        txtDebug.SelectionColor = Color.Green;
                        break;

                    case DebugLevel.Warning:
                        txtDebug.SelectionColor = Color.Red;
                        break;

                    case DebugLevel.Heading:
                        txtDebug.SelectionColor = Color.Purple;
                        if (txtDebug.Text.Length > 0)
                        {
                            s = $"\n{s}";
                        }
                        break;

                    default:
                        break;
                }

                // Replacing the empty selection at the end of the text appends s without
                // recolouring earlier text.
                txtDebug.SelectedText += s;
            }
        }

        /// <summary>
        /// Creates a desktop shortcut for the selected app. Nothing happens when no item is
        /// selected or the id is not found in apps.
        /// </summary>
        private void createDesktopShortcutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listView.SelectedItems.Count > 0)
            {
                var app = apps.GetCitrixAppByIDOrTitle(listView.SelectedItems[0].Name);
                if (app != null)
                {
                    config.CreateDesktopShortcut(app.id, app.title);
                }
            }
        }

        /// <summary>
        /// Same as the desktop handler above, but it adds a Start menu shortcut.
        /// </summary>
        private void createStartmenuShortcutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listView.SelectedItems.Count > 0)
            {
                var app = apps.GetCitrixAppByIDOrTitle(listView.SelectedItems[0].Name);
                if (app != null)
                {
                    config.CreateStartmenuShortcut(app.id, app.title);
                }
            }
        }

        /// <summary>
        /// Runs the interactive check only when cfg reports valid credentials, so it never reaches
        /// the API without them.
        /// </summary>
        private async void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (cfg.ValidCredentials)
            {
                await CheckForUpdate();
                UpdateStatus();
            }
            else
            {
                MessageBox.Show("Please use settings to configure the launcher before updating.", "Unable to check for updates");
            }
        }

        /// <summary>
        /// A silent update check with no dialogs. If the server reports a version different from
        /// currentVersion, it saves UpdateCheckPrompt as true, so the next start's frmMain_Shown
        /// runs CheckForUpdate. It returns true whenever a check was sent, even if that check
        /// failed.
        /// </summary>
        private async Task<bool> AutomaticCheckForUpdate()
        {
            if (cfg.ValidCredentials)
            {
                string fullUsername = string.Empty;
                if (!cfg.username.Contains("@"))
                {
                    Match match = Regex.Match(apiUrl, "https://(devapi|api)[.](?'domain'.*)/ac");
                    if (match.Success)
                    {
                        fullUsername = $"{cfg.username}@{match.Groups["domain"]}";
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    fullUsername = cfg.username;
                }

                using (SytanorAPI sytanorApi = new SytanorAPI(apiUrl, fullUsername, cfg.password, cfg.clientName))
                {
                    var check = await sytanorApi.CheckForUpdate(productId, currentVersion, DeviceKeyGenerator.GetDeviceKey());
                    if (!check.Failed)
                    {
                        if (check.ReturnObject?.Version != currentVersion)
                        {
                            config.UpdateCheckPrompt = true;
                            config.SaveSettings();
                        }
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Interactive update check. Dialogs for failures and for "no updates" appear only when
        /// UpdateCheckPrompt is false, that is when the user started the check by hand. When a
        /// newer version exists, the enforced install date decides between a forced install, a
        /// prompt that shows the deadline, and a plain prompt. Declining sets UpdateCheckPrompt so
        /// the check repeats at the next start.
        /// </summary>
        private async Task<bool> CheckForUpdate()
        {
            UpdateStatus("Checking for updates...");
            if (cfg.ValidCredentials)
            {
                string fullUsername = string.Empty;
                if (!cfg.username.Contains("@"))
                {
                    Match match = Regex.Match(apiUrl, "https://[^.]*[.](.*)/ac");
                    if (match.Success)
                    {
                        fullUsername = $"{cfg.username}@{match.Groups[1]}";
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    fullUsername = cfg.username;
                }

                using (SytanorAPI sytanorApi = new SytanorAPI(apiUrl, fullUsername, cfg.password, cfg.clientName))
                {
                    var check = await sytanorApi.CheckForUpdate(productId, currentVersion, DeviceKeyGenerator.GetDeviceKey());
                    if (check.Failed)
                    {
                        if (!config.UpdateCheckPrompt)
                        {
                            MessageBox.Show(check.Message, "Unable to check for updates");
                        }
                        // This server message clears the startup prompt flag, so later starts stop
                        // checking automatically.
                        if (check.Message == "Unable to locate current version.")
                        {
                            config.UpdateCheckPrompt = false;
                            config.SaveSettings();
                        }
                        return false;
                    }

                    if (check.ReturnObject?.Version != currentVersion)
                    {
                        if (check.ReturnObject.EnforcedInstallDate.HasValue && check.ReturnObject.EnforcedInstallWarningDays.HasValue)
                        {
                            // The sign factor always yields minus the absolute warning days. For a
                            // deadline on day N with either 7 or -7, prompting starts on day N-7.
                            DateTime promptStart = check.ReturnObject.EnforcedInstallDate.Value.AddDays((check.ReturnObject.EnforcedInstallWarningDays.Value < 0 ? 1 : -1) * check.ReturnObject.EnforcedInstallWarningDays.Value);
                            // A deadline in the past forces the install and sets requiredUpdate,
                            // which stops the auto-launch in frmMain_Shown.
                            if (check.ReturnObject.EnforcedInstallDate != null && check.ReturnObject.EnforcedInstallDate < DateTime.Now)
                            {
                                MessageBox.Show("An update is required to continue. Press Ok to continue.", "Update Required");
                                requiredUpdate = true;
                                UpdateAndInstall(check);
                                return true;
                            }
                            else if (promptStart < DateTime.Now)
                            {
                                if (MessageBox.Show($"An update is available. This update is required by {check.ReturnObject.EnforcedInstallDate.Value.ToShortDateString()}. Would you like to update now?", "Update Available", MessageBoxButtons.YesNo) == DialogResult.Yes)
                                {
                                    UpdateAndInstall(check);
                                    return true;
                                }
                                config.UpdateCheckPrompt = true;
                                config.SaveSettings();
                            }
                            else
                            {
                                if (MessageBox.Show("An update is available. Would you like to update now?", "Update Available", MessageBoxButtons.YesNo) == DialogResult.Yes)
                                {
                                    UpdateAndInstall(check);
                                    return true;
                                }
                                config.UpdateCheckPrompt = true;
                                config.SaveSettings();
                            }
                        }
                        else
                        {
                            if (MessageBox.Show("An update is available. Would you like to update now?", "Update Available", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                UpdateAndInstall(check);
                                return true;
                            }
                            config.UpdateCheckPrompt = true;
                            config.SaveSettings();
                        }
                    }
                    else
                    {
                        if (!config.UpdateCheckPrompt)
                        {
                            MessageBox.Show("There are no updates available for this product.", "No New Updates");
                        }
                        // A matching version clears the flag and saves it, so later starts skip
                        // the automatic check.
                        config.UpdateCheckPrompt = false;
                        config.SaveSettings();
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Downloads the installer from VersionURL into the temp folder. On success it sets
        /// UpdateCheckPrompt, starts the downloaded file and closes the form; on failure it shows
        /// the downloader's message. Because it is async void, callers carry on as soon as the
        /// first await begins, and their returns do not wait for the download.
        /// </summary>
        private async void UpdateAndInstall(Result<CheckUpdateResult> check)
        {
            UpdateStatus("Downloading update...");
            using (FileDownloader fd = new FileDownloader())
            {
                var downloadResult = await fd.DownloadFile(check.ReturnObject?.VersionURL, config.TempFolder());
                if (!downloadResult.Failed)
                {
                    UpdateStatus("Update downloaded. Launching install...");
                    // Saved before the installer starts, so the next launch runs the interactive
                    // check again.
                    config.UpdateCheckPrompt = true;
                    config.SaveSettings();
                    Process.Start(downloadResult.FilePath);
                    Close();
                }
                else
                {
                    MessageBox.Show(downloadResult.Message, "Download Failed.");
                }
            }
        }
    }
}
