/*
 * Connects a host Android activity to the application. Execute stores the activity, window and
 * root view in static fields, sets the App name and server globals, and builds the MainView. The
 * remaining public methods pass host events (closing, resuming, going to the background, the back
 * button, an activity result and a microphone-permission answer) to MainView or its lesson and LMS
 * pages, and do nothing while no MainView exists. InvokeOnMainThread runs work on the UI thread
 * and blocks the caller until it completes, so it needs Execute to have set AppMain.
 */
using System;

using Android.App;
using Android.Views;
using Android.Content;
using BelroRex.Utils;
using System.Threading;

namespace BelroRex
{
    public class SellaFen
    {
        public static Activity AppMain;
        public static Window AppWindow;
        public static ViewGroup AppView;

        MainView mainView;
        public SellaFen()
        {
            Result = 0;
            // Captured once at construction, before Execute runs.
            App.pathAppRuntime = System.IO.Directory.GetCurrentDirectory();
        }
        internal static void InvokeOnMainThread(Action action)
        {
            // The event makes the caller wait until the UI-thread action has finished.
            var doneAction = new AutoResetEvent(false);
            AppMain.RunOnUiThread(() => {
                action.Invoke();
                doneAction.Set();
            });
            doneAction.WaitOne();
        }
        public int Result {get;private set;}

        //---------------------------------------------------------------------------------------
        public int Execute(object appMain, object appWindow, object appView, string AppName, string urlServer)
        {
            AppMain = (Activity)appMain;
            AppWindow = (Window)appWindow;
            AppView = (ViewGroup)appView;
            App.NAME = AppName;
            App.url_server = urlServer;
            // The short names "zalnotor" and "cyviria" map to fixed hosts. Any other value is
            // used directly as the web server.
            if (urlServer == "zalnotor")
                App.webServer = "www.lms-provider.example";
            else if (urlServer == "cyviria")
                App.webServer = "lms1.partner.example";
            else
                App.webServer = urlServer;
            // Returns 0 on success; if building MainView throws, the error is shown, any MainView
            // left over from an earlier call is closed, and -1 is returned.
            try
            {
                mainView = new MainView();
                return 0;
            }
            catch (Exception ex)
            {
                MsgBox.Show("Application (dll) error:\r\n\r\n" + ex.Message + "\r\n\r\n" + ex.StackTrace, App.NAME, MsgBox.MsgBoxButton.Ok);
            }
            if (mainView != null)
                mainView.CloseApp(true);
            return -1;
        }
        //---------------------------------------------------------------------------------------
        public void Change()
        {
            try
            {
                if (mainView != null)
                {
                    // Both WebViews are redrawn on the UI thread while this call waits; failures
                    // are ignored.
                    InvokeOnMainThread(() =>
                    {
                        if (mainView.LessonPage != null)
                            mainView.LessonPage.WebView.Invalidate();
                        if (mainView.LmsPage != null)
                            mainView.LmsPage.WebView.Invalidate();
                    });
                }
            }
            catch { }
        }
        //---------------------------------------------------------------------------------------
        //---------------------------------------------------------------------------------------
        public bool Closing()
        {
            // Returns false when there is no MainView; otherwise MainView decides.
            bool closing = false;
            if (mainView != null)
                closing = mainView.MainClosing();
            return closing;
        }
        //---------------------------------------------------------------------------------------
        public void Closed()
        {
            if (mainView != null)
                mainView.MainClosed();
        }

        //---------------------------------------------------------------------------------------
        public void ActivityResult(object objResult)
        {
            if (App.mUploadMessage == null)
                return;
            try
            {
                // Only a Java object is delivered; any other value is dropped without calling the
                // callback.
                if (objResult is Java.Lang.Object result)
                {
                    App.mUploadMessage.OnReceiveValue(result);
                }
            }
            catch { } 
            // Cleared after every delivery attempt, so a callback receives at most one result.
            App.mUploadMessage = null;                    
        }


        //----------------------------------------------------------------
        // Micrófono sólo se bloqueará si la aplicación ya no está activa.
        public void MicroPermission(object objGranted)
        {
            try
            {
                // A non-bool argument, or a missing lesson page, makes the call do nothing.
                if (mainView != null && objGranted is bool granted)
                {
                    if (mainView.LessonPage != null)
                    {
                        if (granted)
                        {
                            // When permission is granted, the lesson's media objects are
                            // initialised and then its recorder, if present, is started.
                            mainView.LessonPage.InitMediaObjects();
                            if (mainView.LessonPage.AudioRecorder != null)
                                mainView.LessonPage.AudioRecorder.StartRecording();
                        }
                        else
                        {
                            // When permission is denied, the page script is told, with
                            // App.RECORDER_ID passed as the argument.
                            mainView.LessonPage.ExecuteScript("AudioRecorder.MicrofonoProhibido(" + App.RECORDER_ID + ");");
                        }
                    }
                }

            }
            catch { }
        }

        //----------------------------------------------------------------
        public void AppBecomeActive()
        {
            if (mainView != null)
                mainView.LoadAppData();
        }
        //----------------------------------------------------------------
        public void AppEnterBackground()
        {
            if (mainView != null)
                mainView.SaveAppData(exit: false); // Puede tardar más de 5 seg y da error
        }
        //----------------------------------------------------------------
        public bool BackPressed()
        {
            if (mainView != null)
            {
                // During a lesson the press is consumed: media stops, progress is saved, the
                // script is notified and the lesson exits, in that order; an exception silently
                // skips the remaining steps.
                if (mainView.RunningLesson)
                {
                    try
                    {
                        mainView.LessonPage.StopMediaObjects();
                        mainView.LessonPage.SetLessonProgress();
                        mainView.LessonPage.ExecuteScript("Flujo.ExitCommandDone();");
                        mainView.LessonPage.ExitLesson();
                    }
                    catch { }
                }
                else 
                {
                    // Defaults to true, so an unloaded LMS page or a failing script leads to a
                    // return of true.
                    string back = "true";
                    try
                    {
                        if(mainView.LmsPage.pageLoaded)
                            back = mainView.LmsPage.ExecuteScriptRetCode("(Contenedor.vista == window.VistaPrincipal || Contenedor.vista == window.VistaLogin).toString();");
                    }
                    catch { }
                    // The script result must be exactly "true", which it is when the LMS page
                    // shows its main or login view; the method then returns true without
                    // navigating.
                    if (back=="true")
                        return true;
                    // Otherwise the WebView goes back one page on the UI thread and the method
                    // returns false.
                    InvokeOnMainThread(() =>
                    {
                        try
                        {
                            mainView.LmsPage.WebView.GoBack();
                        }
                        catch { }
                    });
                }
            }
            return false;
        }

        //---------------------------------------------------------------------------------------
        private static void MsgError(string msg, bool error = true)
        {
            // The title is App.NAME, with " - " and the localised "Error" text appended when error
            // is true.
            string title = App.NAME;
            if (error)
                title += " - " + Lang.Text("Error");
            MsgBox.Show(msg, title, MsgBox.MsgBoxButton.Ok);
        }

    }
}
