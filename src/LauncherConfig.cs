/*
 * Holds the launcher's settings as public properties that SaveSettings writes as indented JSON,
 * and creates or removes .lnk shortcuts on the desktop and in the Start menu's Programs folder.
 * Each shortcut is named after the app title and starts the running executable with a /launch:
 * argument carrying the app id, taking its icon from that id's .ico file in the local app folder.
 * AddMissingShortcuts ties this to an App's display flags.
 */
using IWshRuntimeLibrary;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;

namespace SYTANOR.Hosted.Client
{
    /// <summary>
    /// The launcher's own settings, kept as settings.json in the local app folder, and the shortcuts
    /// that start an app through the launcher.
    /// </summary>
    public class LauncherConfig
    {
        public string ClientName { get; set; }
        /// <summary>
        /// Defaults to the same temp path that TempFolder returns.
        /// </summary>
        public string CitrixAppFolder { get; set; } = Path.GetTempPath();
        public string APIURL { get; set; }
        public bool UseDevAPI { get; set; }
        public bool UpdateCheckPrompt { get; set; }

        /// <summary>
        /// The local app folder, or the named file in it.
        /// </summary>
        public string LocalAppFolder(string file = null)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SYTANOR", "Launcher");
            // Nothing is created here; SaveSettings throws if the folder does not exist yet.
            return file == null ? folder : Path.Combine(folder, file);
        }

        public string TempFolder()
        {
            return Path.GetTempPath();
        }

        public void SaveSettings()
        {
            System.IO.File.WriteAllText(LocalAppFolder("settings.json"), JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        public void CreateDesktopShortcut(string id, string title)
        {
            CreateShortcut(DesktopShortcut(title), id);
        }

        public void CreateStartmenuShortcut(string id, string title)
        {
            CreateShortcut(StartMenuShortcut(title), id);
        }

        public void DeleteDesktopShortcut(string title)
        {
            DeleteShortcut(DesktopShortcut(title));
        }

        public void DeleteStartMenuShortcut(string title)
        {
            DeleteShortcut(StartMenuShortcut(title));
        }

        /// <summary>
        /// Makes the shortcuts the app asks for that are not there yet.
        /// </summary>
        public void AddMissingShortcuts(App app)
        {
            // Presence is checked by title alone, so an existing shortcut with this title is kept
            // even if it points at another id, and two apps sharing a title share one file.
            if (app.showOnDesktop && !System.IO.File.Exists(DesktopShortcut(app.title)))
            {
                CreateDesktopShortcut(app.id, app.title);
            }
            if (app.showOnStartMenu && !System.IO.File.Exists(StartMenuShortcut(app.title)))
            {
                CreateStartmenuShortcut(app.id, app.title);
            }
        }

        private static string DesktopShortcut(string title)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), $"{title}.lnk");
        }

        private static string StartMenuShortcut(string title)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), $"{title}.lnk");
        }

        private void CreateShortcut(string path, string id)
        {
            IWshShortcut shortcut = (IWshShortcut)new WshShell().CreateShortcut(path);
            shortcut.TargetPath = Assembly.GetExecutingAssembly().Location;
            // For the id notepad the shortcut runs the executable with /launch:notepad.
            shortcut.Arguments = $"/launch:{id}";
            shortcut.IconLocation = LocalAppFolder($"{id}.ico");
            shortcut.Save();
        }

        private static void DeleteShortcut(string path)
        {
            // Deleting a shortcut that is not there does nothing.
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
        }
    }
}
