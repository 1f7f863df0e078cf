// Stand-in for the Android API (Android.OS, Android.Runtime, Android.Manifest, Android.Telephony,
// Android.Graphics, Android.Net): only what BelroRex and its host call.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        JellyBean = 16,
        JellyBeanMr1 = 17,
        JellyBeanMr2 = 18,
        Kitkat = 19,
        M = 23,
        UpsideDownCake = 34
    }

    public class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.UpsideDownCake; } }
        }
    }

    /// <summary>
    /// The UI thread's message loop. Prepare makes the calling thread the UI thread, Loop runs the
    /// actions posted to it until Quit.
    /// </summary>
    public sealed class Looper
    {
        readonly Thread thread = Thread.CurrentThread;
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public static Looper MainLooper { get; private set; }

        public static void Prepare() { MainLooper = new Looper(); }

        public static void Loop()
        {
            Looper looper = MainLooper;
            foreach (Action action in looper.queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex) { Console.Error.WriteLine("UI thread: " + ex); }
            }
        }

        /// <summary>The calling thread's looper: the main one on the UI thread, else null.</summary>
        public static Looper MyLooper() { return MainLooper != null && MainLooper.IsCurrentThread ? MainLooper : null; }

        public void Quit() { queue.CompleteAdding(); }

        internal bool IsCurrentThread { get { return Thread.CurrentThread == thread; } }

        /// <summary>Runs the action at once on the UI thread, else queues it for the loop.</summary>
        public static void Run(Action action)
        {
            if (MainLooper.IsCurrentThread)
                action();
            else
                MainLooper.queue.Add(action);
        }
    }

    public class StatFs : Java.Lang.Object
    {
        readonly DriveInfo drive;
        public StatFs(string path) { drive = new DriveInfo(Path.GetFullPath(path)); }
        public long TotalBytes { get { return drive.TotalSize; } }
        public long AvailableBytes { get { return drive.AvailableFreeSpace; } }
        public long BlockSize { get { return 4096; } }
        public long BlockCount { get { return TotalBytes / BlockSize; } }
        public long AvailableBlocks { get { return AvailableBytes / BlockSize; } }
    }
}

namespace Android.Runtime
{
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}

namespace Android.Manifest
{
    public static class Permission
    {
        public const string RecordAudio = "android.permission.RECORD_AUDIO";
    }
}

namespace Android.Telephony
{
    public enum PhoneType { None = 0 }

    /// <summary>A device without a phone radio.</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        public PhoneType PhoneType { get { return PhoneType.None; } }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public static Color Transparent { get { return new Color(); } }
    }

    public class Paint : Java.Lang.Object { }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly System.Uri uri;
        Uri(string uriString) { uri = new System.Uri(uriString); }
        public static Uri Parse(string uriString) { return new Uri(uriString); }
        public string Scheme { get { return uri.Scheme; } }
        /// <summary>The decoded path.</summary>
        public string Path { get { return System.Uri.UnescapeDataString(uri.AbsolutePath); } }
    }
}
