using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Webkit;
using BelroRex;
using BelroRex.Utils;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BelroRex.Tests
{
    /// <summary>
    /// Does the host activity's part for one start of the app, as example/Host does, on a UI
    /// thread of the tests' own; a later AppHost on the same folder is a restart.
    /// </summary>
    sealed class AppHost
    {
        /// <summary>
        /// One looper thread serves every AppHost in the run, so it is started only once; the
        /// assembly attribute above keeps tests from sharing it at the same time.
        /// </summary>
        static readonly object uiLock = new object();
        static bool uiStarted;

        public readonly string DataFolder;
        public readonly Activity Activity;
        public readonly ViewGroup Content;
        public readonly SellaFen SellaFen = new SellaFen();
        public readonly ManualResetEventSlim Exited = new ManualResetEventSlim();
        /// <summary>
        /// Stays -99 until the app calls the exit action, so a test can tell "never exited" from a
        /// real exit code.
        /// </summary>
        public int ExitCode = -99;

        public AppHost(string dataFolder)
        {
            lock (uiLock)
            {
                if (!uiStarted)
                {
                    var ready = new ManualResetEventSlim();
                    // Prepare runs before ready is set, so the constructor's own OnUi call finds a
                    // prepared looper. The thread is a background thread, so it never keeps the
                    // test process alive.
                    new Thread(() => { Looper.Prepare(); ready.Set(); Looper.Loop(); }) { IsBackground = true }.Start();
                    ready.Wait();
                    uiStarted = true;
                }
            }
            DataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
            // A restart is a new process: the statics that a process starts with come back.
            typeof(Settings).GetField("dict", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new Dictionary<string, object>());
            BelroRex.App.REMOTE_COURSESPATH[0] = BelroRex.App.REMOTE_DEFAULTPATH;
            BelroRex.App.REMOTE_RUNTIMEPATH[0] = BelroRex.App.REMOTE_DEFAULTPATH;
            BelroRex.App.mUploadMessage = null;
            // Tests read Shown under this same lock while dialogs are added on the UI thread.
            lock (AlertDialog.Shown)
                AlertDialog.Shown.Clear();
            Activity = new Activity(dataFolder);
            // Code that reads Application.Context now sees this start's data folder and not the
            // last host's.
            Application.Context = Activity;
            Content = new ViewGroup(Activity);
            OnUi(() => Content.Layout(0, 0, 800, 600));
            // Each new host takes over the exit action, so only the latest host's ExitCode and
            // Exited are set.
            Java.Lang.JavaSystem.ExitAction = code => { ExitCode = code; Exited.Set(); };
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "belrorex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The listener is stopped before the port is returned, so nothing listens on it. Tests use
        /// such a port both for a server started later and for a server that never answers.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The content server on a free loopback port, serving a new folder with an LMS
        /// page and the lesson COURSE01/L01 of version 0001.</summary>
        public static ContentServer.Server Site(out string url, out string folder, int port = 0)
        {
            folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "index.htm"), "<html><body>LMS</body></html>");
            string lesson = Directory.CreateDirectory(Path.Combine(folder, "courses", "0001", "COURSE01", "L01")).FullName;
            File.WriteAllText(Path.Combine(lesson, "index.htm"), "<html><body>Lesson</body></html>");
            // 600 lines of 14 characters each make a lesson.js of 8400 bytes.
            File.WriteAllText(Path.Combine(lesson, "lesson.js"), string.Concat(Enumerable.Repeat("var step = 1;\n", 600)));
            // Byte i wraps modulo 256 (i = 256 gives 0), so this is a repeating 0..255 binary
            // pattern of 5000 bytes.
            File.WriteAllBytes(Path.Combine(lesson, "intro.mp4"), Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
            if (port == 0)
                port = FreePort();
            url = "http://127.0.0.1:" + port;
            return new ContentServer.Server(folder, port);
        }

        public void SetSetting(string key, string value)
        {
            var editor = Activity.GetSharedPreferences("Settings", Android.Content.FileCreationMode.Private).Edit();
            editor.PutString(key, value);
            editor.Apply();
        }

        public string GetSetting(string key)
        {
            // Reads through a new Activity on the same folder, so it sees what was stored, as the
            // next start would.
            var all = new Activity(DataFolder).GetSharedPreferences("Settings", Android.Content.FileCreationMode.Private).All;
            return all.TryGetValue(key, out object value) ? value.ToString() : null;
        }

        public int Execute(string webServer, string appName = "BelroRexTest")
        {
            return OnUi(() => SellaFen.Execute(Activity, new Window(), Content, appName, webServer));
        }

        /// <summary>Starts the app and waits until its course list has loaded.</summary>
        public MainView Start(string webServer)
        {
            Assert.Equal(0, Execute(webServer));
            WaitFor(() => MainView._this.LmsPage != null && MainView._this.LmsPage.pageLoaded);
            return MainView._this;
        }

        /// <summary>Starts the app with the content server as its CNCP server, and the lesson
        /// COURSE01/L01 from the course list's run_lesson link.</summary>
        public MainView StartLesson(string url, string lesson = "L01")
        {
            SetSetting("CNCPServer", url.Substring("http://".Length));
            MainView main = Start(url);
            // id=7 is the Lesson row that tests later look up.
            Top.FollowLink("cmd://run_lesson?id=7&course=COURSE01&lesson=" + lesson + "&version=0001");
            WaitFor(() => main.RunningLesson && main.LessonPage.WebView.Url != null);
            return main;
        }

        public T OnUi<T>(Func<T> function)
        {
            T result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            // Exceptions are caught here and rethrown on the caller, so a failure on the UI thread
            // fails the test. done is set in every case, so the wait below always ends.
            Looper.Run(() => {
                try { result = function(); }
                catch (Exception ex) { error = ex; }
                done.Set();
            });
            done.Wait();
            if (error != null)
                throw new Exception("On the UI thread", error);
            return result;
        }

        public void OnUi(Action action) { OnUi(() => { action(); return 0; }); }

        /// <summary>
        /// Polls every 20 ms on the calling thread, not the UI thread; the default limit is 30 s.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Condition not met in " + seconds + " s.");
                Thread.Sleep(20);
            }
        }

        /// <summary>Waits for the dialog that shows the text of that key.</summary>
        public AlertDialog Dialog(string key)
        {
            AlertDialog dialog = null;
            WaitFor(() => {
                lock (AlertDialog.Shown)
                    dialog = AlertDialog.Shown.LastOrDefault(d => d.Message == Lang.Text(key));
                return dialog != null;
            });
            return dialog;
        }

        public WebView Top
        {
            // The child added last is the one on top.
            get { return OnUi(() => (WebView)Content.GetChildAt(Content.ChildCount - 1)); }
        }

        /// <summary>Ends the app as the user would, and waits for the process to end.</summary>
        public void Quit()
        {
            OnUi(() => { SellaFen.Closing(); SellaFen.Closed(); });
            Assert.True(Exited.Wait(20000));
        }
    }
}
