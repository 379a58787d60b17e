using SYTANOR.Hosted.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SYTANOR.Hosted.Client.Tests
{
    /// <summary>
    /// A launcher in a folder of its own, driven as the program drives itself: on a thread with a
    /// message loop, each dialog it opens answered by the test.
    /// </summary>
    public class Launcher
    {
        public const string ClientName = "test-client";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "sytanor-tests", Guid.NewGuid().ToString("N"));
        public readonly List<string> Dialogs = new List<string>();
        public Action<Form> Answer;
        public frmMain Form;

        public Launcher()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(Folder, "Desktop"));
            Directory.CreateDirectory(Config.LocalAppFolder());
            Environment.CurrentDirectory = Folder;
            Answer = f => f.DialogResult = DialogResult.Yes;
        }

        public LauncherConfig Config
        {
            get
            {
                var settings = new LauncherConfig().LocalAppFolder("settings.json");
                return File.Exists(settings) ? Newtonsoft.Json.JsonConvert.DeserializeObject<LauncherConfig>(File.ReadAllText(settings)) : new LauncherConfig();
            }
        }

        /// <summary>
        /// Saves the settings and credential the settings dialog would.
        /// </summary>
        public void SignIn(string user, string password, bool updateCheckPrompt = false)
        {
            new LauncherConfig { ClientName = ClientName, CitrixAppFolder = Folder, APIURL = "https://api.sytanor.test:5443", UpdateCheckPrompt = updateCheckPrompt }.SaveSettings();
            new CitrixConfig { username = user, domain = "sytanor.test", password = password, clientName = ClientName }.SaveSettings();
        }

        public object Field(string name) => typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(Form);

        public void SetField(string name, object value) => typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, value);

        /// <summary>
        /// Runs the test's steps with the main window, made at the first run, as its own UI thread would.
        /// </summary>
        public void Run(Func<Task> steps)
        {
            OnUiThread(() =>
            {
                Form = Form ?? new frmMain();
                return steps();
            });
        }

        /// <summary>
        /// Calls a method of the main window and waits for what it returns.
        /// </summary>
        public async Task<object> Call(string name, params object[] args)
        {
            var result = typeof(frmMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(Form, args);
            if (result is Task task)
            {
                await task;
                return task.GetType().GetProperty("Result")?.GetValue(task);
            }
            return result;
        }

        /// <summary>
        /// Windows Forms under Mono marshals every await to the first thread that had a message loop,
        /// so all tests share one UI thread, which answers each modal dialog of the running test.
        /// </summary>
        private static Launcher running;
        private static readonly SynchronizationContext uiThread = StartUiThread();

        private static SynchronizationContext StartUiThread()
        {
            SynchronizationContext context = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                context = new WindowsFormsSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(context);
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && !f.IsDisposed);
                    if (dialog != null)
                    {
                        running.Dialogs.Add(dialog.Text);
                        running.Answer(dialog);
                    }
                };
                timer.Start();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return context;
        }

        public void OnUiThread(Func<Task> action)
        {
            running = this;
            var done = new TaskCompletionSource<bool>();
            uiThread.Post(async _ =>
            {
                try
                {
                    await action();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }, null);
            if (!done.Task.Wait(TimeSpan.FromMinutes(2)))
            {
                throw new TimeoutException("The launcher did not finish.");
            }
        }
    }
}
