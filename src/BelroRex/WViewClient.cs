using System;
using Android.Webkit;

namespace BelroRex
{
    /// <summary>
    /// The pages' WebViewClient: tells when the page has loaded or failed, and hands each cmd://
    /// URL that the page follows to its owner's command handler instead of loading it.
    /// </summary>
    class WViewClient : WebViewClient
    {
        internal class ErrorEventArgs : EventArgs
        {
            internal string error;
        }

        internal event EventHandler LoadError;
        internal event EventHandler PageFinished;
        internal Action<string> Command;

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if (!url.StartsWith("cmd://"))
                return false;
            Command?.Invoke(url);
            return true;
        }

        public override void OnPageFinished(WebView view, string url)
        {
            PageFinished?.Invoke(this, EventArgs.Empty);
        }

        public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
            LoadError?.Invoke(this, new ErrorEventArgs { error = description });
        }
    }
}
