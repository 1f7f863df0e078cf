using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using Android.Webkit;
using BelroRex.DatabaseModels;
using BelroRex.Utils;
using Logging;

namespace BelroRex
{
    /// <summary>
    /// The course-list (LMS) page: loads it from the web server, runs its commands, and downloads
    /// the lessons it starts.
    /// </summary>
    class LmsPage
    {
        private WebView webView;
        internal WebView WebView
        {
            get { return this.webView; }
        }

        /// <summary>
        /// Whether the LMS page has loaded.
        /// </summary>
        internal bool pageLoaded;
        private readonly ManualResetEventSlim loadDone = new ManualResetEventSlim();

        /// <summary>
        /// The signed-in user, as the page's login command said.
        /// </summary>
        private string[] login;

        internal LmsPage()
        {
            WViewClient wvc = new WViewClient();
            wvc.PageFinished += (sender, e) =>
            {
                pageLoaded = true;
                loadDone.Set();
            };
            wvc.LoadError += (sender, e) =>
            {
                LogEvent.Log.Warn("LMS page failed to load...: " + ((WViewClient.ErrorEventArgs)e).error);
                pageLoaded = false;
                loadDone.Set();
            };
            wvc.Command = this.UrlCommand;
            webView = WebPage.Create(wvc);
            webView.SetWebChromeClient(new FileChooserClient());
        }

        /// <summary>
        /// Puts the page on screen, loads it from the web server and waits until it has finished
        /// or failed. Returns whether it loaded.
        /// </summary>
        internal bool Execute()
        {
            string url = App.webServer;
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                url = "https://" + url;
            loadDone.Reset();
            SellaFen.InvokeOnMainThread(() =>
            {
                if (!MainView._this.IsChildView(webView))
                    SellaFen.AppView.AddView(webView, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
                webView.LoadUrl(url);
            });
            loadDone.Wait();
            return pageLoaded;
        }

        /// <summary>
        /// Runs the script on the UI thread and returns what the web view gives back, without its
        /// JSON quotes.
        /// </summary>
        internal string ExecuteScriptRetCode(string script)
        {
            string result = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            WebPage.ExecuteScript(webView, script, new ScriptResult(value =>
            {
                result = value;
                done.Set();
            }));
            done.Wait();
            return result == null ? null : result.Trim('"');
        }

        private void UrlCommand(string url)
        {
            try
            {
                string command = url.Substring(6);
                string parameters = "";
                if (command.IndexOf('?') > 0)
                {
                    parameters = command.Substring(command.IndexOf('?') + 1);
                    command = command.Substring(0, command.IndexOf('?'));
                }
                Dictionary<string, string> qs = Text.ParseQueryString(parameters);
                switch (command.ToLower())
                {
                    case "run_lesson":
                        long id = long.Parse(qs["id"]);
                        string course = qs["course"], lesson = qs["lesson"], version = qs["version"];
                        Task.Run(() => this.RunLesson(id, course, lesson, version));
                        break;
                    case "login":
                        this.login = new string[] { qs["user"], qs["name"], qs["session"] };
                        break;
                    default:
                        LogEvent.Log.Debug("Command '" + url + "' not implemented.");
                        break;
                }
            }
            catch (Exception ex)
            {
                LogEvent.Log.Error("Command [" + url.Split('?')[0] + "] error: " + ex.Message);
            }
        }

        /// <summary>
        /// Finds or adds the lesson's row, downloads its files when its start page is not local
        /// yet, and runs it in the lesson page.
        /// </summary>
        private void RunLesson(long id, string course, string lesson, string version)
        {
            try
            {
                MasterDB mdb = MainView._this.Mdb;
                Lesson row = mdb.TableLesson.FirstOrDefault(l => l.Id == id);
                if (row == null)
                {
                    row = new Lesson(id);
                    mdb.AddItem(row);
                }
                row.Course = course;
                row.LessonBase = LessonPath(version, 6, course, lesson);
                if (!FIO.FileExists(Path.Combine("data", row.LessonBase.Replace('/', Path.DirectorySeparatorChar), "index.htm")))
                    this.DownloadLessonFiles(version, course, lesson, "", 6, false);
                MainView._this.LessonPage.LoadLesson(row);
                MainView._this.RunningLesson = true;
            }
            catch (Exception ex)
            {
                LogEvent.Log.Error("Run lesson " + course + "-" + lesson + " error: " + ex.Message);
            }
        }

        /// <summary>
        /// A lesson's remote folder: its 4-character version folder, its course and its lesson.
        /// </summary>
        private static string LessonPath(string version, short version_n, string course, string lesson)
        {
            string versionFolder = string.IsNullOrEmpty(version) ? version_n.ToString("0000") : version;
            return versionFolder + "/" + course + "/" + lesson;
        }

        /// <summary>
        /// Stores the login that the page gave in the account row.
        /// </summary>
        internal void UpdateLoginData()
        {
            string[] user = this.login;
            Account account = MainView._this.Account;
            if (user == null || account == null)
                return;
            account.UserName = user[0];
            account.UserFullName = user[1];
            account.Session = user[2];
        }

        /// <summary>
        /// Stores the lesson row and passes its id, status, score and total time to the page.
        /// </summary>
        internal void UpdateLessons(Lesson lesson)
        {
            if (lesson == null)
                return;
            MasterDB mdb = MainView._this.Mdb;
            if (!mdb.TableLesson.Contains(lesson))
                mdb.AddItem(lesson);
            mdb.TableLesson.Updated();
            WebPage.ExecuteScript(webView, "UpdateLesson(" + lesson.Id + ",'" + Text.jsStringEncode(lesson.LessonStatus) + "'," + lesson.ScoreRaw + ",'" + Text.jsStringEncode(lesson.TotalTime) + "');");
        }

        /// <summary>
        /// Downloads a lesson's files: its packed index, then each file it lists through the back
        /// downloader. The Downloads row of the course and lesson gets a new list holding the
        /// package entry "course-lesson" and an entry per file with its status.
        /// </summary>
        internal void DownloadLessonFiles(string version, string course, string lesson, string parameters, short version_n, bool background)
        {
            string package = course + "-" + lesson;
            string lessonPath = LessonPath(version, version_n, course, lesson) + "/";
            Action download = () =>
            {
                MasterDB mdb = MainView._this.Mdb;
                Downloads downloads = mdb.TableDownloads.FirstOrDefault(d => d.Course == course && d.Lesson == lesson);
                if (downloads == null)
                {
                    downloads = new Downloads(0, course, lesson, new List<DownloadFile>());
                    mdb.AddItem(downloads);
                }
                // The package entry's version reads back in RestorePendingBackDownloads as the same
                // version arguments.
                DownloadFile packageFile = new DownloadFile(package, string.IsNullOrEmpty(version) ? version_n.ToString() : version_n + "-" + version, 490);
                List<DownloadFile> files = new List<DownloadFile> { packageFile };
                if (ContentDownloader.GetLibraryIndex(lessonPath + "libidx"))
                {
                    packageFile.Status = 200;
                    foreach (string line in FIO.GetLinesFromFile(Path.Combine("data", (lessonPath + "lib.idx").Replace('/', Path.DirectorySeparatorChar))))
                    {
                        string[] fileCrc = line.Split(',');
                        if (fileCrc[0].Trim().Length > 0)
                            files.Add(new DownloadFile(lessonPath + fileCrc[0].Trim(), fileCrc.Length > 1 ? fileCrc[1].Trim() : "0"));
                    }
                }
                downloads.DownloadFiles = files;
                mdb.TableDownloads.Updated();
                foreach (DownloadFile file in files)
                {
                    if (App.IsCanceling)
                        break;
                    if (file != packageFile)
                        MainView._this.BackDownloader.DownloadFile(file, package);
                }
                mdb.TableDownloads.Updated();
            };
            if (background)
                Task.Run(download);
            else
                download();
        }

        /// <summary>
        /// Hands the result of a script to an action.
        /// </summary>
        private class ScriptResult : Java.Lang.Object, IValueCallback
        {
            private readonly Action<string> action;
            internal ScriptResult(Action<string> action)
            {
                this.action = action;
            }
            public void OnReceiveValue(Java.Lang.Object value)
            {
                action(value == null ? null : value.ToString());
            }
        }

        /// <summary>
        /// Keeps the callback of the page's file input for the activity's result, and opens the
        /// file chooser.
        /// </summary>
        private class FileChooserClient : WebChromeClient
        {
            public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
            {
                App.mUploadMessage = filePathCallback;
                SellaFen.AppMain.StartActivityForResult(fileChooserParams.CreateIntent(), 1);
                return true;
            }
        }
    }
}
