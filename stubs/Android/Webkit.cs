// Stand-in for the Android API (Android.Webkit): a web view with no JavaScript engine. It fetches
// file:// and http(s):// pages, or takes them from its client's ShouldInterceptRequest, and reports
// them to its client on the UI thread; scripts are only recorded. Each page load (with the page's
// title) and script is written to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Webkit
{
    public enum CacheModes { NoCache = 2 }

    public enum ClientError { Connect = -6, FileNotFound = -14 }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool DatabaseEnabled { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public CacheModes CacheMode { get; set; }
        public void SetSupportZoom(bool support) { }
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, Stream data) { Data = data; }
        public Stream Data { get; }
    }

    /// <summary>The MIME types of the usual extensions of a web page's files.</summary>
    public sealed class MimeTypeMap : Java.Lang.Object
    {
        static readonly Dictionary<string, string> types = new Dictionary<string, string> {
            { "htm", "text/html" }, { "html", "text/html" }, { "js", "application/javascript" }, { "css", "text/css" },
            { "json", "application/json" }, { "xml", "text/xml" }, { "txt", "text/plain" }, { "png", "image/png" },
            { "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "gif", "image/gif" }, { "svg", "image/svg+xml" },
            { "mp3", "audio/mpeg" }, { "wav", "audio/x-wav" }, { "mp4", "video/mp4" } };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension)
        {
            return types.TryGetValue(extension, out string type) ? type : null;
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) { return null; }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) { return false; }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) { return false; }

        public class FileChooserParams : Java.Lang.Object
        {
            public Intent CreateIntent() { return new Intent(Intent.ActionGetContent); }
        }
    }

    public class WebView : ViewGroup
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly List<string> history = new List<string>();
        WebViewClient client = new WebViewClient();
        WebChromeClient chromeClient;

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        /// <summary>The page's text as last fetched.</summary>
        public string Page { get; private set; }
        /// <summary>The scripts run on this view, in order.</summary>
        public List<string> Scripts { get; } = new List<string>();
        /// <summary>The files handed to the page's file input.</summary>
        public List<string> UploadedFiles { get; } = new List<string>();
        public int InvalidateCount { get; private set; }

        public void SetWebViewClient(WebViewClient client) { this.client = client; }
        public void SetWebChromeClient(WebChromeClient client) { chromeClient = client; }

        public void LoadUrl(string url)
        {
            // A "javascript:" URL is only recorded here and never runs, unlike Android, which runs
            // it in the page.
            if (url.StartsWith("javascript:"))
            {
                Record(url.Substring("javascript:".Length));
                return;
            }
            Console.WriteLine("page: " + url);
            Task.Run(async () => {
                string page = null, error = null;
                try
                {
                    WebResourceResponse response;
                    if (url == "about:blank")
                        page = "";
                    else if ((response = client.ShouldInterceptRequest(this, new ResourceRequest(url))) != null)
                        page = new StreamReader(response.Data).ReadToEnd();
                    else if (url.StartsWith("file://"))
                        page = File.ReadAllText(new Uri(url).LocalPath);
                    else
                        page = await http.GetStringAsync(url);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                Looper.Run(() => {
                    if (error != null)
                    {
                        Console.WriteLine("page error: " + url + " " + error);
                        client.OnReceivedError(this, url.StartsWith("file://") ? ClientError.FileNotFound : ClientError.Connect, error, url);
                        return;
                    }
                    Url = url;
                    Page = page;
                    history.Add(url);
                    Match title = Regex.Match(page, "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    Console.WriteLine("page finished: " + url + (title.Success ? " \"" + title.Groups[1].Value.Trim() + "\"" : ""));
                    client.OnPageFinished(this, url);
                });
            });
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Record(script);
            // The callback always gets "null" at once in this stub. Android runs the script and
            // later passes its JSON result.
            resultCallback?.OnReceiveValue(new Java.Lang.String("null"));
        }

        void Record(string script)
        {
            lock (Scripts)
                Scripts.Add(script);
            Console.WriteLine("script: " + script.Replace("\r", "").Replace("\n", " "));
        }

        /// <summary>
        /// Going back here reloads the previous URL as a new load. Android's GoBack moves through
        /// the back-forward list and can restore the page from it.
        /// </summary>
        public void GoBack()
        {
            if (history.Count < 2)
                return;
            history.RemoveAt(history.Count - 1);
            string previous = history[history.Count - 1];
            history.RemoveAt(history.Count - 1);
            LoadUrl(previous);
        }

        public override void Invalidate() { InvalidateCount++; }

        /// <summary>A link the page follows, as a user's tap on it: the client may take it over,
        /// else it is loaded.</summary>
        public void FollowLink(string url)
        {
            Looper.Run(() => {
                if (!client.ShouldOverrideUrlLoading(this, url))
                    LoadUrl(url);
            });
        }

        /// <summary>A tap on the page's file input: the chrome client is asked to choose a file,
        /// and what it hands back goes to the page.</summary>
        public void TapFileInput()
        {
            Looper.Run(() => chromeClient?.OnShowFileChooser(this, new FileInputCallback(this), new WebChromeClient.FileChooserParams()));
        }

        class ResourceRequest : Java.Lang.Object, IWebResourceRequest
        {
            public ResourceRequest(string url) { Url = Android.Net.Uri.Parse(url); }
            public Android.Net.Uri Url { get; }
        }

        class FileInputCallback : Java.Lang.Object, IValueCallback
        {
            readonly WebView view;
            public FileInputCallback(WebView view) { this.view = view; }
            public void OnReceiveValue(Java.Lang.Object value)
            {
                Console.WriteLine("upload: " + value);
                lock (view.UploadedFiles)
                    view.UploadedFiles.Add(value?.ToString());
            }
        }
    }
}
