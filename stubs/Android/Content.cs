// Stand-in for the Android API (Android.Content, Android.Content.PM): only what BelroRex and its
// host call. Shared preferences are kept one file a name in the files folder.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Telephony;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    public class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string TelephonyService = "phone";

        readonly string filesDir;

        public Context(string filesDir) { this.filesDir = filesDir; }

        public Java.IO.File FilesDir { get { return new Java.IO.File(filesDir); } }
        public string PackageName { get { return "belrorex.host"; } }
        public PackageManager PackageManager { get { return new PackageManager(); } }

        public Java.Lang.Object GetSystemService(string name)
        {
            if (name == TelephonyService)
                return new TelephonyManager();
            if (name == ActivityService)
                return new ActivityManager();
            return null;
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return new SharedPreferences(Path.Combine(filesDir, "shared_prefs", name + ".prefs"));
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public Intent(string action) { Action = action; }
        public string Action { get; }
    }

    public interface ISharedPreferences : IDisposable
    {
        IDictionary<string, object> All { get; }
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        void Apply();
    }

    /// <summary>A preferences name kept as lines "key=escaped value" in a file.</summary>
    class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly object fileLock = new object();
        readonly string file;
        readonly List<KeyValuePair<string, string>> edits = new List<KeyValuePair<string, string>>();

        internal SharedPreferences(string file) { this.file = file; }

        public IDictionary<string, object> All
        {
            get
            {
                var all = new Dictionary<string, object>();
                lock (fileLock)
                {
                    if (File.Exists(file))
                        foreach (string line in File.ReadAllLines(file))
                        {
                            int eq = line.IndexOf('=');
                            if (eq > 0)
                                all[line.Substring(0, eq)] = Uri.UnescapeDataString(line.Substring(eq + 1));
                        }
                }
                return all;
            }
        }

        /// <summary>
        /// Every Edit call here returns this same object and shares its pending edits. In Android
        /// each Edit call gives its own editor.
        /// </summary>
        public ISharedPreferencesEditor Edit() { return this; }

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            edits.Add(new KeyValuePair<string, string>(key, value));
            return this;
        }

        public ISharedPreferencesEditor Remove(string key) { return PutString(key, null); }

        /// <summary>
        /// Here the file is written before Apply returns. Android applies in memory and writes to
        /// disk in the background.
        /// </summary>
        public void Apply()
        {
            lock (fileLock)
            {
                IDictionary<string, object> all = All;
                foreach (var edit in edits)
                {
                    if (edit.Value == null)
                        all.Remove(edit.Key);
                    else
                        all[edit.Key] = edit.Value;
                }
                edits.Clear();
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                var lines = new List<string>();
                foreach (var item in all)
                    lines.Add(item.Key + "=" + Uri.EscapeDataString(item.Value.ToString()));
                File.WriteAllLines(file, lines);
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public enum PackageInfoFlags { Configurations = 16384 }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Any package name gives version code 1 in this stub. Android throws for an unknown
            // package.
            return new PackageInfo { VersionCode = 1 };
        }
    }
}
