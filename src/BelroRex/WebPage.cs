using System;
using Android.Graphics;
using Android.Webkit;

namespace BelroRex
{
    /// <summary>
    /// The LMS and lesson pages' WebView, built and scripted the way FormErrorConnection does with
    /// its own.
    /// </summary>
    internal static class WebPage
    {
        /// <summary>
        /// The view comes back with no parent; the caller adds it. Its background is transparent,
        /// so what lies behind it shows through.
        /// </summary>
        internal static WebView Create(WViewClient client)
        {
            WebView webView = new WebView(SellaFen.AppMain);
            webView.Alpha = 1;
            webView.SetBackgroundColor(Color.Transparent);
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.DomStorageEnabled = true;
            webView.Settings.AllowFileAccess = true;
            webView.Settings.SetSupportZoom(true);
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.DisplayZoomControls = false;
            webView.Settings.AllowUniversalAccessFromFileURLs = true;
            // Media may start without a tap, so page audio or video can play on load.
            webView.Settings.MediaPlaybackRequiresUserGesture = false;
            // No cache is used, so every load asks the server again.
            webView.Settings.CacheMode = CacheModes.NoCache;
            webView.Settings.LoadWithOverviewMode = true;
            webView.Settings.UseWideViewPort = true;
            webView.FocusableInTouchMode = true;
            webView.Focusable = true;
            webView.HapticFeedbackEnabled = false;
            webView.SetWebViewClient(client);
            return webView;
        }

        internal static void ExecuteScript(WebView webView, string script, IValueCallback resultCallback = null)
        {
            // WebView calls must run on the UI thread.
            SellaFen.InvokeOnMainThread(() =>
            {
                // A failing call is only logged: the caller sees no exception and resultCallback
                // is never called.
                try
                {
                    webView.EvaluateJavascript(script, resultCallback);
                }
                catch (Exception ex)
                {
                    Logging.LogEvent.Log.Error("ExecuteScript error: " + ex.Message);
                }
            });
        }
    }
}
