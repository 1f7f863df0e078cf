using System;
using System.IO;
using Android.Webkit;
using BelroRex.DatabaseModels;
using BelroRex.Utils;

namespace BelroRex
{
    /// <summary>
    /// The page that runs a lesson (or, with download set, the download page), with the lesson's
    /// audio recorder.
    /// </summary>
    class LessonPage
    {
        private WebView webView;
        private AudioRecorder audioRecorder;
        private Lesson lesson;
        private DateTime started;

        internal LessonPage(bool download)
        {
            WViewClient wvc = new LessonClient();
            wvc.LoadError += (sender, e) =>
            {
                Logging.LogEvent.Log.Error("Lesson page failed to load...: " + ((WViewClient.ErrorEventArgs)e).error);
            };
            webView = WebPage.Create(wvc);
        }

        internal WebView WebView
        {
            get { return this.webView; }
        }

        internal AudioRecorder AudioRecorder
        {
            get { return this.audioRecorder; }
        }

        /// <summary>
        /// Loads the lesson's start page, index.htm in its folder under data/, and keeps the lesson
        /// row with the time it started.
        /// </summary>
        internal void LoadLesson(Lesson lesson)
        {
            this.lesson = lesson;
            this.started = DateTime.Now;
            string page = Path.Combine(App.GetDirectoryAppData(), "data", lesson.LessonBase.Replace('/', Path.DirectorySeparatorChar), "index.htm");
            SellaFen.InvokeOnMainThread(() => webView.LoadUrl("file://" + page));
        }

        internal void InitMediaObjects()
        {
            if (this.audioRecorder == null)
                this.audioRecorder = new AudioRecorder();
        }

        internal void StopMediaObjects()
        {
            if (this.audioRecorder != null)
                this.audioRecorder.StopRecording();
        }

        internal void CloseMediaObjects()
        {
            if (this.audioRecorder != null)
            {
                this.audioRecorder.Dispose();
                this.audioRecorder = null;
            }
        }

        /// <summary>
        /// Stores the time since the lesson started as its SessionTime; when final, it is added to
        /// TotalTime and the lesson is marked accessed now and not synchronized.
        /// </summary>
        internal void SetLessonProgress(bool interim = false)
        {
            if (this.lesson == null)
                return;
            long seconds = (long)(DateTime.Now - this.started).TotalSeconds;
            this.lesson.SessionTime = Time.NumToStr(seconds);
            if (!interim)
            {
                this.lesson.TotalTime = Time.NumToStr(Time.StrToNum(this.lesson.TotalTime) + seconds);
                this.lesson.LastAccess = DateTime.Now.Ticks;
                this.lesson.IsSynchronized = false;
            }
            MainView._this.Mdb.TableLesson.Updated();
        }

        /// <summary>
        /// Releases the media objects, clears the page and hands the lesson back to MainView.
        /// </summary>
        internal void ExitLesson()
        {
            this.CloseMediaObjects();
            SellaFen.InvokeOnMainThread(() => webView.LoadUrl("about:blank"));
            Lesson exited = this.lesson;
            this.lesson = null;
            MainView._this.ExitLesson(exited);
        }

        internal void ExecuteScript(string script)
        {
            WebPage.ExecuteScript(webView, script);
        }

        /// <summary>
        /// Answers the page's requests for files under data/ with their bytes read back from the
        /// content files' obscured form; .mp4 files, stored plain, and other URLs are left to the
        /// web view.
        /// </summary>
        private class LessonClient : WViewClient
        {
            public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
            {
                string path = request.Url.Path;
                string data = Path.Combine(App.GetDirectoryAppData(), "data") + Path.DirectorySeparatorChar;
                if (request.Url.Scheme != "file" || !path.StartsWith(data) || path.EndsWith(".mp4") || !File.Exists(path))
                    return null;
                string mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(path).TrimStart('.').ToLower());
                return new WebResourceResponse(mimeType, null, new MemoryStream(Security.ReadEncryptedBytes(path)));
            }
        }
    }
}
