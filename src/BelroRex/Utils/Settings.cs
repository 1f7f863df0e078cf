/*
 * Caches the app's private "Settings" shared preferences in a static dictionary and keeps both in
 * step on writes. The static constructor loads the cache once. Load reads only from the cache,
 * while Save updates the cache and the stored preferences together. IsFirstLaunchAfterUpdate uses
 * Load and Save to remember the last installed version code.
 */
using Android.Content;
using Android.Content.PM;
using System;
using System.Collections.Generic;
using System.Text;

namespace BelroRex.Utils
{
    internal static partial class Settings
    {
        static Dictionary<string, object> dict = new Dictionary<string, object>();

        static Settings()
        {
            GetSettings();
        }

        internal static void GetSettings()
        {
            try
            {
                // A non-empty cache is never reloaded, so later outside changes to the preferences
                // are not seen; an empty cache is read again on each call.
                if (dict.Count > 0)
                {
                    return;
                }
                ISharedPreferences preferences = Android.App.Application.Context.GetSharedPreferences("Settings", FileCreationMode.Private);
                if (preferences != null)
                {
                    dict = new Dictionary<string, object>(preferences.All);
                    preferences.Dispose();
                }
            }
            catch { }
        }

        internal static string GetData()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                foreach (KeyValuePair<string, object> item in dict)
                {
                    // Each entry becomes key=value on its own line with the value percent-escaped,
                    // so values containing = or newlines still fit on one line.
                    sb.Append(item.Key + "=" + Uri.EscapeDataString(item.Value.ToString()) + "\n");
                }
            }
            catch { }
            return sb.ToString();
        }

        internal static string Load(string key)
        {
            string value = "";
            try
            {
                if (dict.ContainsKey(key))
                {
                    value = dict[key].ToString() ?? "";
                }

            }
            catch { }
            return value;
        }

        /// <summary>
        /// The key is first removed from both the cache and the editor, so a null or empty value
        /// deletes the setting instead of storing it. Apply writes the preferences in the
        /// background, while the cache is updated at once.
        /// </summary>
        internal static void Save(string key, string value)
        {
            try
            {
                ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("Settings", FileCreationMode.Private);
                ISharedPreferencesEditor editor = prefs.Edit();
                if (dict.ContainsKey(key))
                {
                    dict.Remove(key);
                    editor.Remove(key);
                }
                if (!string.IsNullOrEmpty(value))
                {
                    dict.Add(key, value);
                    editor.PutString(key, value);
                }
                editor.Apply();
                editor.Dispose();
                prefs.Dispose();
            }
            catch { }
        }
        internal static bool IsFirstLaunchAfterUpdate()
        {
            bool isFirstLaunchAfterUpdate = false;
            int appVersion = 0;
            try
            {
                Context context = Android.App.Application.Context;
                appVersion = context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.Configurations).VersionCode;
            }
            catch { }
            // Starts at -1 so that a first install still counts, even when a failed version lookup
            // leaves appVersion at 0. For example, a stored 12 and a current 13 return true and
            // store 13, and later calls return false until the version code rises.
            int lastVersion = -1;
            string sVersion = Settings.Load("lastVersion");
            if (!string.IsNullOrEmpty(sVersion))
            {
                lastVersion = int.Parse(sVersion);
            }
            if (appVersion > lastVersion)
            {
                Settings.Save("lastVersion", appVersion.ToString());
                isFirstLaunchAfterUpdate = true;
            }
            return isFirstLaunchAfterUpdate;
        }

    }
}
