using System;
using Android.Webkit;
using Android.Graphics;
using Android.OS;
using System.IO;
using BelroRex.Utils;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using System.Collections.Generic;

namespace BelroRex
{
    class FormErrorConnection
    {
        private WebView webView;
        internal WebView WebView{
            get{ 
                return this.webView; 
            }
        }

        /// <summary>
        /// -1 while the form is open, 1 when the page confirmed new settings, 0 on any other
        /// command.
        /// </summary>
        internal int Result
        {
            get;
            private set;
        }

        internal FormErrorConnection()
        {
            webView = new WebView(SellaFen.AppMain);
            webView.Alpha = 1;
            webView.SetBackgroundColor(Color.Transparent);
            // Below API 18 the view is rendered in software, matching the transparent background
            // set above.
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.JellyBeanMr2)
            {
                webView.SetLayerType(Android.Views.LayerType.Software, null); 
            }
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.DomStorageEnabled = false;
            webView.Settings.DatabaseEnabled = false;
            webView.Settings.AllowContentAccess = false;
            webView.Settings.AllowFileAccess = true;
            webView.Settings.SetSupportZoom(true);
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.DisplayZoomControls = false;
			if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.JellyBean) {
                webView.Settings.AllowUniversalAccessFromFileURLs = true;
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.JellyBeanMr1) {
			        webView.Settings.MediaPlaybackRequiresUserGesture = false;
			    }
            }
            webView.Settings.CacheMode = CacheModes.NoCache;
            webView.Settings.LoadWithOverviewMode = true;
            webView.Settings.UseWideViewPort = true;
            webView.FocusableInTouchMode = true;
            webView.Focusable = true;
            webView.HapticFeedbackEnabled = false;
            webView.Clickable = false;

            WViewClient wvc = new WViewClient();
            // A page that fails to load is fatal: an error is shown and the app is closed.
            wvc.LoadError += (sender, e) =>
            {
                string msg = "Web page failed to load...: " + ((WViewClient.ErrorEventArgs)e).error;
                Logging.LogEvent.Log.Error(msg);
                MsgBox.Show(msg, App.NAME + " - " + Lang.Text("Error"), MsgBox.MsgBoxButton.Ok);
                MainView._this.CloseApp(true);
            };
            wvc.Command = this.UrlCommand;
			webView.SetWebViewClient(wvc);

			if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat) {
				webView.LayoutChange += (sender, e) =>
                {
					this.AdjustViewport();
				};
			}

            LoadPage();
        }

        private void ExecuteScript(string script)
        {
			// WebView calls must run on the UI thread. EvaluateJavascript exists only from API 19;
			// older versions run the script through a javascript: URL.
			SellaFen.InvokeOnMainThread(()=>{
				try{
					if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat) {
						webView.EvaluateJavascript(script, null);
					} else {
						webView.LoadUrl("javascript: " + script);
					}
				}
				catch(Exception ex){
					Logging.LogEvent.Log.Error("ExecuteScript error: " + ex.Message);
				}
			});
        }

        private void LoadPage()
        {
            string url = "file://"+System.IO.Path.Combine(App.GetDirectoryAppData(), "data" + Path.DirectorySeparatorChar + "connection.htm");
            webView.LoadUrl(url);
        }

        internal void ShowDialog(string exMsg)
        {
            Result = -1;

            AdjustViewport();

            // Every value goes through jsStringEncode because each one is placed inside a
            // single-quoted JavaScript literal.
            string par = "'" + Text.jsStringEncode(exMsg) + "','" + Text.jsStringEncode(App.proxy_server) + "','" + Text.jsStringEncode(App.proxy_user) + "','" + Text.jsStringEncode(App.proxy_password) + "','" + Text.jsStringEncode(App.cncp_server) + "'";
            this.ExecuteScript("FormConnection(" + par + ");");
        }

        internal void AdjustViewport()
        {
            ViewGroup group = SellaFen.AppView;
            // The view is sized to the host before its width and height are passed to the page.
            webView.Layout(0, 0, group.Width, group.Height);
            this.ExecuteScript("AdjustViewport(" + this.webView.Width.ToString() + ", " + this.webView.Height.ToString() + ");");
        }

        internal void UrlCommand(string url)
        {
            try
            {
                if (url.StartsWith("cmd://"))
                {
                    bool success = false;
                    string strParameters = "";
                    string strUrl = url.Substring(6);
                    // A "?" at index 0 is not taken as a separator, because the command name would
                    // then be empty.
                    if (strUrl.IndexOf("?") > 0)
                    {
                        strParameters = strUrl.Substring(strUrl.IndexOf("?") + 1);
                        strUrl = strUrl.Substring(0, strUrl.IndexOf('?'));
                    }
                    strUrl = strUrl.ToLower();
                    if (strUrl.Equals("form_connection"))
                    {
                        Dictionary<string, string> qs = Utils.Text.ParseQueryString(strParameters);
                        // qs["..."] throws if a key is missing. The catch below then logs the
                        // error and Result keeps its previous value.
                        if (qs.Count > 0 && qs["result"] == "1")
                        {
                            success = true;
                            App.proxy_server = qs["proxy_server"];
                            App.proxy_user = qs["proxy_user"];
                            App.proxy_password = qs["proxy_password"];
                            App.cncp_server = qs["cncp_server"];
                        }
                    }
                    else
                    {
                        Logging.LogEvent.Log.Debug("Command '" + url + "' not implemented.");
                    }


                    if (success)
                    {
                        Result = 1;
                    }
                    else
                    {
                        Result = 0;
                    }
                }
                else
                {
                    Logging.LogEvent.Log.Debug("Unknown command: " + url);
                }

            }
            catch (Exception ex)
            {
                // Only the part before "?" is logged, so the proxy password in the query never
                // reaches the log.
                string logUrl = url == null ? null : url.Split('?')[0];
                Logging.LogEvent.Log.Error("Command [" + logUrl + "] error: " + ex.Message);
            }
        }
    }
}
