/*
 * File helpers that resolve names against the app data directory, read text through the Security
 * decryption helper, report storage figures through Android StatFs and format byte counts. Most
 * methods log or swallow exceptions and return a fallback (null, an empty list or string, false,
 * MinValue or 0) instead of throwing; GetFreeSpace, CopyStream and CheckDir let exceptions
 * through. Compress.UnPack uses CopyStream to move data into memory.
 */
using Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using File = System.IO.File;

namespace BelroRex.Utils
{
    internal static class FIO
    {

        /// <summary>
        /// Keeps the part of fileName up to and including the last separator and appends it to the
        /// app data directory. For example, "data/a.bin" gives appdata/data/, while a name with no
        /// separator or only a leading one gives the app data directory itself. With create set, a
        /// missing directory is made. Any failure, including a null fileName, is logged and returns
        /// null.
        /// </summary>
        internal static string GetStorageFolder(string fileName, bool create = false)
        {
            try
            {
                string dir = App.GetDirectoryAppData();
                string filePath = fileName.Substring(0, fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                if (!string.IsNullOrEmpty(filePath) && filePath != Path.DirectorySeparatorChar.ToString())
                {
                    dir = Path.Combine(dir, filePath);
                }
                if (create && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                return dir;
            }
            catch (Exception ex)
            {
                LogEvent.Log.Error("Error reading storage folder: "+fileName+"\r\n"+ex.Message);
            }
            return null;
        }
        internal static IList<string> GetLinesFromFile(string fileName)
        {
            IList<string> lines = new List<string>();
            try
            {
                // The file goes through the decryption helper before decoding, and a UTF-8 byte
                // order mark is skipped by starting the decode at offset 3.
                byte[] bytes = Utils.Security.ReadEncryptedBytes(Path.Combine(App.GetDirectoryAppData(), fileName));

                int offset = 0;
                if (bytes.Length > 2 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF)
                {
                    offset = 3;
                }

                // CRLF is folded to LF before splitting, so both line endings give the same lines;
                // a trailing newline leaves a final empty entry. On error the empty list created
                // above is returned.
                lines = Encoding.UTF8.GetString(bytes, offset, bytes.Length - offset).Replace("\r\n", "\n")
                    .Split(new[] { '\n' });
            }
            catch (Exception ex)
            {
                LogEvent.Log.Error("Error reading lines of text file: " + fileName + "\r\n" + ex.Message);
            }
            return lines;
        }

        internal static string ReadFileIntoString(string fileName, bool decript = true)
        {
            string lines = "";
            try
            {
                string fullPathFile = Path.Combine(App.GetDirectoryAppData(), fileName);
                // Plain reads bypass decryption and the BOM check. Otherwise the same
                // decrypt-and-skip-BOM path as GetLinesFromFile is used, and any failure returns
                // an empty string.
                if (!decript)
                {
                    return File.ReadAllText(fullPathFile, Encoding.UTF8);
                }
                byte[] bytes = Utils.Security.ReadEncryptedBytes(fullPathFile);

                int offset = 0;
                if (bytes.Length > 2 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF)
                {
                    offset = 3;
                }

                lines = Encoding.UTF8.GetString(bytes, offset, bytes.Length - offset);
            }
            catch (Exception ex)
            {
                LogEvent.Log.Error("Error reading text file: " + fileName + "\r\n" + ex.Message);
            }
            return lines;
        }
        internal static bool FileExists(string fileName)
        {
            bool exists = false;
            try
            {
                exists = File.Exists(Path.Combine(App.GetDirectoryAppData(), fileName));
            }
            catch { }
            return exists;
        }
        internal static DateTime GetLastFileTime(string fileName)
        {
            // DateTime.MinValue stands for a missing file or any error, so callers can compare
            // against it.
            DateTime timeOfFile = DateTime.MinValue;
            try
            {
                string fullPathFile = Path.Combine(App.GetDirectoryAppData(), fileName);
                if (File.Exists(fullPathFile))
                {
                    timeOfFile = File.GetLastWriteTime(fullPathFile);
                }
            }
            catch { }
            return timeOfFile;
        }

        /// <summary>
        /// StatFs reports on the file system that holds the folder, so the result is that file
        /// system's used space (total minus available), not the size of the folder's own files.
        /// Below API 18 the deprecated block counts are multiplied by the block size; newer
        /// versions use the byte properties. Any error yields 0.
        /// </summary>
        internal static ulong GetFolderSize(string folder)
        {
            ulong size = 0;
            try
            {
                using (var stat = new Android.OS.StatFs(folder))
                {
#pragma warning disable CS0618, CA1416
                    size = (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.JellyBeanMr2)
                        ? (ulong)((long)stat.BlockCount - (long)stat.AvailableBlocks) * (ulong)stat.BlockSize
                        : (ulong)(stat.TotalBytes - stat.AvailableBytes);
#pragma warning restore CS0618, CA1416
                }
            }
            catch { }
            return size;
        }

        internal static void LogLocalFolderSize()
        {
            string folder = Path.Combine(App.GetDirectoryAppData(), "data");
            ulong size = FIO.GetFolderSize(folder);
            Console.WriteLine("Folder: " + folder + " Size: " + GetSizeString(size, 1024, 10, " "));
        }

        /// <summary>
        /// Uses the same split by API level as GetFolderSize but has no try block, so a bad folder
        /// path throws to the caller.
        /// </summary>
        internal static ulong GetFreeSpace(string folder)
        {
            ulong size = 0;
            using (var stat = new Android.OS.StatFs(folder))
            {
#pragma warning disable CS0618, CA1416
                size = (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.JellyBeanMr2)
                    ? (ulong)stat.AvailableBlocks * (ulong)stat.BlockSize
                    : (ulong)stat.AvailableBytes;
#pragma warning restore CS0618, CA1416
            }
            return size;
        }

        internal static string GetSizeStringInGB(ulong sizeInBytes)
        {
            // Example: 1,610,612,736 bytes is 1.5 GB and prints as "1.5 GB"; from 10 GB up, the
            // value is rounded to whole gigabytes.
            double size = sizeInBytes / 1024.0 / 1024 / 1024;
            return size < 10.0 ? $"{size:0.#} GB" : $"{size:F0} GB";
        }

        /// <summary>
        /// Divides by 1024 per unit and stops at the first unit where the value is under
        /// promoteLimit, showing one decimal below decimalLimit and none above it. With the
        /// defaults, 1536 bytes is not under 1024, becomes 1.5 KB, which is under 10, so the result
        /// is "1.5 KB"; 20480 bytes becomes "20 KB". Anything beyond the GB range stays in TB with
        /// no further promotion.
        /// </summary>
        internal static string GetSizeString(ulong sizeInBytes, double promoteLimit = 1024, double decimalLimit = 10, string separator = " ")
        {
            if (sizeInBytes < promoteLimit)
            {
                return $"{sizeInBytes}{separator}B";
            }
            double size = sizeInBytes / 1024.0;
            //kB
            if (size < decimalLimit)
            {
                return $"{size:F1}{separator}KB";
            }
            if (size < promoteLimit)
            {
                return $"{size:F0}{separator}KB";
            }
            //MB
            size = size / 1024;
            if (size < decimalLimit)
            {
                return $"{size:F1}{separator}MB";
            }
            if (size < promoteLimit)
            {
                return $"{size:F0}{separator}MB";
            }
            //GB
            size = size / 1024;
            if (size < decimalLimit)
            {
                return $"{size:F1}{separator}GB";
            }
            if (size < promoteLimit)
            {
                return $"{size:F0}{separator}GB";
            }
            //TB
            size = size / 1024;
            if (size < decimalLimit)
            {
                return $"{size:F1}{separator}TB";
            }
            return $"{size:F0}{separator}TB";
        }

        /// <summary>
        /// Copies from the current position of inStream in 4 KB chunks until Read returns 0, then
        /// flushes outStream; neither stream is rewound.
        /// </summary>
        internal static void CopyStream(Stream inStream, Stream outStream, bool closeStreams = false)
        {
            byte[] buffer = new byte[4096];
            int bytesRead;

            while ((bytesRead = inStream.Read(buffer, 0, buffer.Length)) > 0)
            {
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
            bool ok = false;
            try
            {
                string tempFileName = folder;
                // An empty folder string fails this index, and the catch turns that into false.
                if (tempFileName[tempFileName.Length - 1] != Path.DirectorySeparatorChar)
                {
                    tempFileName += Path.DirectorySeparatorChar;
                }
                tempFileName += "file.dummy.tmp";
                // Writability is shown by creating and closing a fixed-name file. ok is set before
                // the delete, so a failed delete still reports true.
                File.Create(tempFileName).Close();
                ok = true;
                File.Delete(tempFileName);
            }
            catch { }
            return ok;
        }
        internal static string CheckDir(string dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }
    }
}
