using System;
using System.Collections.Generic;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;

namespace BelroRex.Utils
{
	internal enum StorageLocation
	{
		Local, Temp, Roaming, AllUsers
	}

	internal static class Settings
	{
		private static Dictionary<string, object> dict;

		/// <summary>
		/// Loads preferences once when first touched; later GetSettings calls return early if
		/// anything is cached.
		/// </summary>
		static Settings()
		{
			dict = new Dictionary<string, object>();
			GetSettings();
		}

		internal static void GetSettings()
		{
			try
			{
				if (dict.Count > 0)
					return;

				var pref = Application.Context.GetSharedPreferences("Settings", FileCreationMode.Private);
				if (pref != null)
				{
					dict = new Dictionary<string, object>(pref.All);
					pref.Dispose();
				}
			}
			catch { }
		}

		internal static string GetData()
		{
			var data = new StringBuilder();
			try
			{
				foreach (var d in dict)
				{
					// Values are URL-escaped so an "=" or newline inside a value cannot break the
					// key=value lines.
					data.Append(d.Key + "=" + Uri.EscapeDataString(d.Value.ToString()) + "\n");
				}
			}
			catch { }
			return data.ToString();
		}

		/// <summary>
		/// Returns an empty string for unknown keys or on any error.
		/// </summary>
		internal static string Load(string key)
		{
			string s = "";
			try
			{
				if (dict.ContainsKey(key))
				{
					string dic = dict[key].ToString();
					if (dic != null)
						s = dic;
				}
			}
			catch { }
			return s;
		}

		/// <summary>
		/// Updates the cache and the stored preferences together; a null or empty value removes the
		/// key. Apply writes asynchronously.
		/// </summary>
		internal static void Save(string key, string value)
		{
			try
			{
				var pref = Application.Context.GetSharedPreferences("Settings", FileCreationMode.Private);
				var editr = pref.Edit();
				if (dict.ContainsKey(key))
				{
					dict.Remove(key);
					editr.Remove(key);
				}
				if (!String.IsNullOrEmpty(value))
				{
					dict.Add(key, value);
					editr.PutString(key, value);
				}
				editr.Apply();
				editr.Dispose();
				pref.Dispose();
			}
			catch { }
		}

		/// <summary>
		/// Missing stored version counts as -1, so a fresh install reports true; the new version is
		/// saved so the next call returns false.
		/// </summary>
		internal static bool IsFirstLaunchAfterUpdate()
		{
			bool first = false;
			int sversion = 0;
			try
			{
				var context = Application.Context;
				sversion = context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.Configurations).VersionCode;
			}
			catch { }
			int lversion = -1;
			string lbuild = Load("lastVersion");
			if (!String.IsNullOrEmpty(lbuild))
				lversion = int.Parse(lbuild);
			if (sversion > lversion)
			{
				Save("lastVersion", sversion.ToString());
				first = true;
			}
			return first;
		}
	}
}
