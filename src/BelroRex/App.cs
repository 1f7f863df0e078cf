using System.IO;
using BelroRex.Utils;
using System.Threading;
using Android.Webkit;

namespace BelroRex
{
    /// <summary>
    /// The application's state and settings, shared by every part.
    /// </summary>
    internal static class App
    {
        internal static string NAME;
#if DEBUG
        internal static readonly bool DEBUG = true;
#else
        internal static readonly bool DEBUG = false;
#endif
        internal static bool SLOWHARDWARE;
        internal static bool IsCanceling;

        /// <summary>
        /// The lesson data of a single-lesson start; empty for the course list.
        /// </summary>
        internal static string urlData;
        internal static string url_server;
        internal static string webServer;
        internal static string pathAppRuntime;
        /// <summary>
        /// This is SellaFen's own LMS.
        /// </summary>
        internal static bool lms_sellafen = true;

        internal static string proxy_server;
        internal static string proxy_user;
        internal static string proxy_password;
        internal static string cncp_server;

        /// <summary>
        /// The maker's content server; the courses and runtime paths start there.
        /// </summary>
        internal static string REMOTE_DEFAULTPATH = "https://www.lms-provider.example/courses/";
        internal static string[] REMOTE_COURSESPATH = { REMOTE_DEFAULTPATH };
        internal static string[] REMOTE_RUNTIMEPATH = { REMOTE_DEFAULTPATH };
        internal static int REMOTE_ACTIVE = 0;

        internal static int RECORDER_ID = 0;

        /// <summary>
        /// The page's file chooser callback, waiting for the activity's result.
        /// </summary>
        internal static IValueCallback mUploadMessage;

        internal static void Sleep(int ms)
        {
            Thread.Sleep(ms);
        }

        internal static string GetDirectoryAppData()
        {
            return FIO.CheckDir(Android.App.Application.Context.FilesDir.AbsolutePath);
        }

        internal static string GetDirectoryDatabase()
        {
            return FIO.CheckDir(Path.Combine(GetDirectoryAppData(), "databases"));
        }
    }
}
