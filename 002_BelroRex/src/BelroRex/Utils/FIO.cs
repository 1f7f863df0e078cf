using System;
using System.IO;

using Android.OS;

namespace BelroRex.Utils
{
	internal static class FIO
	{
		#region File System
		/// <summary>
		/// Returns bytes available to this app at the folder's mount point; zero if StatFs reports
		/// nothing available.
		/// </summary>
		internal static UInt64 GetFreeSpace(string folder)
		{
			UInt64 freeSpace = 0;
			using (var statFs = new StatFs(folder))
			{
				// Block-count properties are the only ones on older Android; both are cast to
				// 64-bit before multiplying so large volumes do not overflow.
				if (Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr2)
				{
					freeSpace = ((UInt64)statFs.AvailableBlocks * (UInt64)statFs.BlockSize);
				}
				else
				{
					freeSpace = (UInt64)statFs.AvailableBytes;
				}
			}
			return freeSpace;
		}

		internal static string GetSizeStringInGB(UInt64 sizeInBytes)
		{
			// Uses binary units, so 1073741824 bytes gives 1 and 5368709120 gives 5.
			double sizeInGB = (double)sizeInBytes / 1024 / 1024 / 1024;
			// Below 10 GB one optional decimal is kept ("9.5 GB", "3 GB"); above it the value is
			// rounded to whole units.
			if (sizeInGB < 10)
				return string.Format("{0:0.#} GB", sizeInGB);
			else
				return string.Format("{0:F0} GB", sizeInGB);
		}

		/// <summary>
		/// Steps through B, KB, MB, GB, TB by 1024; a unit is used while the value is under
		/// promoteLimit, with one decimal under decimalLimit. Example: 10000 bytes is 9.77 KB,
		/// shown as "9.8 KB".
		/// </summary>
		internal static string GetSizeString(UInt64 sizeInBytes, double promoteLimit = 1024, double decimalLimit = 10, string separator = " ")
		{
			// 999 B
			if (sizeInBytes < promoteLimit)
				return string.Format("{0}{1}B", sizeInBytes, separator);
			// 9.7 kB
			double sizeInKB = ((double)sizeInBytes / 1024);
			if (sizeInKB < decimalLimit)
				return string.Format("{0:F1}{1}KB", sizeInKB, separator);
			// 345 kB
			if (sizeInKB < promoteLimit)
				return string.Format("{0:F0}{1}KB", sizeInKB, separator);
			// 9.7 MB
			double sizeInMB = (sizeInKB / 1024);
			if (sizeInMB < decimalLimit)
				return string.Format("{0:F1}{1}MB", sizeInMB, separator);
			// 345 MB
			if (sizeInMB < promoteLimit)
				return string.Format("{0:F0}{1}MB", sizeInMB, separator);
			// 9.7 GB
			double sizeInGB = (sizeInMB / 1024);
			if (sizeInGB < decimalLimit)
				return string.Format("{0:F1}{1}GB", sizeInGB, separator);
			// 345 GB
			if (sizeInGB < promoteLimit)
				return string.Format("{0:F0}{1}GB", sizeInGB, separator);
			// 9.7 TB
			double sizeInTB = (sizeInGB / 1024);
			if (sizeInTB < decimalLimit)
				return string.Format("{0:F1}{1}TB", sizeInTB, separator);
			// 345 TB
			return string.Format("{0:F0}{1}TB", sizeInTB, separator);
		}

		/// <summary>
		/// Copies until Read returns zero, then flushes; streams stay open unless closeStreams is
		/// set, so callers can rewind the output.
		/// </summary>
		internal static void CopyStream(Stream inStream, Stream outStream, bool closeStreams = false)
		{
			byte[] buffer = new byte[4096];
			while (true)
			{
				int bytesRead = inStream.Read(buffer, 0, buffer.Length);
				if (bytesRead <= 0)
					break;
				else
					outStream.Write(buffer, 0, bytesRead);
			}
			outStream.Flush();
			if (closeStreams)
			{
				outStream.Close();
				inStream.Close();
			}
		}

		internal static bool CanWriteToFolder(string folder)
		{
			bool canWrite = false;
			try
			{
				string fileName = folder;
				// An empty folder string throws here and is reported as not writable.
				if (fileName[fileName.Length - 1] != Path.DirectorySeparatorChar)
					fileName += Path.DirectorySeparatorChar.ToString();
				fileName += "file.dummy.tmp";
				File.Create(fileName).Close();
				// Set before the delete, so a folder that allows create but not delete still
				// counts as writable.
				canWrite = true;
				File.Delete(fileName);
			}
			catch { }
			return canWrite;
		}

		/// <summary>
		/// Creates the folder if needed and returns the same path for chaining.
		/// </summary>
		internal static string CheckDir(string dir)
		{
			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);

			return dir;
		}
		#endregion File System
	}
}
