using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using BelroRex.Utils;
using BelroRex.DatabaseModels;

namespace BelroRex
{
    /// <summary>
    /// Fetches course and runtime files, their indexes and their remote checksums over HTTP, and
    /// writes most of them XOR-obscured under the local storage folder.
    /// </summary>
    class ContentDownloader : IDisposable
    {
        /// <summary>
        /// Keys currently being fetched, shared by every caller of Download and DownloadUrl. A
        /// second caller for the same key waits on this list instead of opening its own request, so
        /// one file is never written by two threads at once.
        /// </summary>
        private static List<string> downloadingFiles = new List<string>();

        internal ContentDownloader()
        {
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Rejects any path holding a ".." segment, split on both separators, so a relative path
        /// cannot climb out of the storage folder. Spaces around the segment are trimmed first, so
        /// " .. " is refused too.
        /// </summary>
        private static bool HasParentSegment(string relativePath)
        {
            foreach (string part in relativePath.Split('/', '\\'))
            {
                if (part.Trim() == "..")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fetches a packed index, unpacks it and stores it as obscured text lines "name,crc". Any
        /// failure is tried once more; false comes back only after the second failure.
        /// </summary>
        internal static bool GetLibraryIndex(string filePath, int repeat = 0)
        {
            WebResponse response = null;
            try
            {
                if (String.IsNullOrEmpty(filePath) || HasParentSegment(filePath))
                {
                    return false;
                }

                string server = App.REMOTE_COURSESPATH[App.REMOTE_ACTIVE] + filePath;
                // Runtime files live under a separate remote root; everything else is taken from
                // the course root.
                if(filePath.StartsWith("runtimes/runtime")){
                    server = App.REMOTE_RUNTIMEPATH[App.REMOTE_ACTIVE] + filePath;
                }

                // A remote "libidx" name is stored locally as "lib.idx"; for example "c1/libidx"
                // becomes "data/c1/lib.idx" using the platform separator.
                string strIdxFile = "data" + Path.DirectorySeparatorChar + filePath.Replace("/", Path.DirectorySeparatorChar.ToString()).Replace("libidx", "lib.idx");

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server);
                request.Proxy = WebRequest.DefaultWebProxy;
                request.Timeout = 60000;
                request.AllowWriteStreamBuffering = false;
                response = request.GetResponse();
                Stream dataStream = response.GetResponseStream();
                MemoryStream destinationStream = new MemoryStream();
                FIO.CopyStream(dataStream, destinationStream, false);
                dataStream.Dispose();
                response.Close();

                //DESCOMPACTA E GERA INDEX
                destinationStream.Position = 0;
                MemoryStream ms = Compress.UnPack(destinationStream);
                destinationStream.Dispose();

                // An empty unpacked stream leaves any existing local index untouched while still
                // returning true.
                if (ms.Length > 0)
                {
                    StringBuilder sb = new StringBuilder();

                    BinaryReader br = new BinaryReader(ms);

                    // Record layout: an Int32 count, then per record a UInt32 crc, an Int16 name
                    // length and that many ISO-8859-1 bytes. The text is re-encoded as UTF-8
                    // before it is written.
                    int numberOfRecords = br.ReadInt32();
                    for (int i = 0; i < numberOfRecords; i++)
                    {
                        uint crc = br.ReadUInt32();
                        short l = br.ReadInt16();
                        byte[] b = br.ReadBytes(l);
                        string s = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(b, 0, l);
                        sb.Append(s+","+crc.ToString() + "\n");
                    }

                    string indexName = strIdxFile.Substring(strIdxFile.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    string localFile = System.IO.Path.Combine(FIO.GetStorageFolder(strIdxFile, true), indexName);
                    var keyPassword = Security.GetEncryptKey(localFile);
                    using (FileStream fs = File.Open(localFile, FileMode.Create, FileAccess.Write))
                    {
                        byte[] buffer = Encoding.UTF8.GetBytes(sb.ToString());

                        // The key is derived from the target path, so the same path must be used
                        // when the file is read back.
                        Security.XORBuffer(buffer, keyPassword, 0);
                        fs.Write(buffer, 0, buffer.Length);
                        fs.Flush();
                    }
                }
                ms.Dispose();
            }
            catch (Exception ex)
            {
                if (response != null) response.Close();
                // The retry passes repeat = 1, so there are at most two attempts and the error is
                // logged only once.
                if (repeat < 1)
                {
                    return GetLibraryIndex(filePath, 1);
                }
                Logging.LogEvent.Log.Error("GetLibraryIndex " + filePath + " - " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Streams a lesson list straight to disk, obscuring each chunk on the way.
        /// </summary>
        internal static bool GetLessonList(string filePath, int repeat = 0)
        {
            WebResponse response = null;
            try
            {
                if (String.IsNullOrEmpty(filePath) || HasParentSegment(filePath))
                {
                    return false;
                }

                // Lesson lists sit one level above the course root, so "/courses/" is removed from
                // the runtime root.
                string server = App.REMOTE_RUNTIMEPATH[App.REMOTE_ACTIVE].Replace("/courses/", "/") + filePath;
                string strFile = "data" + Path.DirectorySeparatorChar + (filePath.Replace("/", Path.DirectorySeparatorChar.ToString()));
                string indexName = strFile.Substring(strFile.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                string localFile = System.IO.Path.Combine(FIO.GetStorageFolder(strFile, true), indexName);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server);
                request.Proxy = WebRequest.DefaultWebProxy;
                request.Timeout = 60000;
                request.AllowWriteStreamBuffering = false;
                response = request.GetResponse();
                Stream dataStream = response.GetResponseStream();

                var keyPassword = Security.GetEncryptKey(localFile);
                using (FileStream fs = File.Open(localFile, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[4096];

                    int bytesRead;
                    int dataRead = 0;
                    while ((bytesRead = dataStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // dataRead is the offset of this chunk within the whole file, so the key
                        // stays aligned across 4096-byte reads. With two full reads the second
                        // chunk starts at offset 4096.
                        Security.XORBuffer(buffer, keyPassword, dataRead, bytesRead);
                        dataRead += bytesRead;
                        fs.Write(buffer, 0, bytesRead);
                    }
                    fs.Flush();
                }

                dataStream.Dispose();
                response.Close();
            }
            catch (Exception ex)
            {
                if (response != null) response.Close();
                if (repeat < 1)
                {
                    return GetLessonList(filePath, 1);
                }
                Logging.LogEvent.Log.Error("GetLessonList " + filePath + " - " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the remote checksum as a string, or "" when the path is empty or both attempts
        /// fail. Failures are logged as warnings, not errors.
        /// </summary>
        internal static string GetRemoteCrc(string filePath, int repeat = 0)
        {
            string crc = "";
            WebResponse response = null;
            try
            {
                if (String.IsNullOrEmpty(filePath))
                {
                    return crc;
                }

                string server = App.REMOTE_COURSESPATH[App.REMOTE_ACTIVE] + filePath;
                if (filePath.StartsWith("runtimes/runtime")){
                    server = App.REMOTE_RUNTIMEPATH[App.REMOTE_ACTIVE] + filePath;
                }
                else if (filePath.StartsWith("dexwaycloud/")){
                    server = App.REMOTE_RUNTIMEPATH[App.REMOTE_ACTIVE].Replace("/courses/", "/") + filePath;
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server);
                request.Proxy = WebRequest.DefaultWebProxy;
                request.Timeout = 60000;
                request.AllowWriteStreamBuffering = false;
                response = request.GetResponse();
                Stream dataStream = response.GetResponseStream();
                // Files under "dexwaycloud/" serve their checksum as text; every other file serves
                // a binary UInt32 that is turned into a decimal string.
                if (filePath.StartsWith("dexwaycloud/")){
                    crc = (new System.IO.StreamReader(dataStream)).ReadToEnd();
                }
                else{
                    crc = (new BinaryReader(dataStream)).ReadUInt32().ToString();
                }
                dataStream.Dispose();
                response.Close();
            }
            catch (Exception ex)
            {
                if (response != null) response.Close();
                if (repeat < 1)
                {
                    return GetRemoteCrc(filePath, 1);
                }
                Logging.LogEvent.Log.Warn("GetRemoteCrc " + filePath + " - " + ex.Message);
            }
            return crc;
        }

        /// <summary>
        /// Uses a HEAD request and takes the ETag with its quotes removed as the checksum. A
        /// response without an ETag throws, which leads to the retry and then to "".
        /// </summary>
        internal static string GetRemoteCrcZalnotorCloudFile(string filePath, int repeat = 0)
        {
            string crc = "";
            WebResponse response = null;
            try
            {
                if (String.IsNullOrEmpty(filePath))
                {
                    return crc;
                }

                string server = App.REMOTE_RUNTIMEPATH[App.REMOTE_ACTIVE].Replace("/courses/", "/") + filePath;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server);
                request.Proxy = WebRequest.DefaultWebProxy;
                request.Timeout = 60000;
                request.AllowWriteStreamBuffering = false;
                request.Method = "HEAD";
                response = request.GetResponse();

                crc = response.Headers["ETag"].Replace("\"", "");

                response.Close();
            }
            catch (Exception ex)
            {
                if (response != null) response.Close();
                if (repeat < 1)
                {
                    return GetRemoteCrcZalnotorCloudFile(filePath, 1);
                }
                Logging.LogEvent.Log.Warn("GetRemoteCrcZalnotorCloud " + filePath + " - " + ex.Message);
            }
            return crc;
        }

        /// <summary>
        /// Downloads a URL unobscured to a local path. When the same URL is already in flight, this
        /// call waits for it and then reports whether the file exists.
        /// </summary>
        internal static bool DownloadUrl(string url, string localFile, int repeat = 0)
        {
            bool success = false;
            string file = null;
            if (String.IsNullOrEmpty(url) || String.IsNullOrEmpty(localFile) || HasParentSegment(localFile)){
                return success;
            }
            WebResponse response = null;
            try
            {
                var filePath = localFile.Replace("/", Path.DirectorySeparatorChar.ToString());
                string fileName = filePath.Substring(filePath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                file = System.IO.Path.Combine(FIO.GetStorageFolder(filePath, true), fileName);

                // The membership test and the insert must run under one lock, or two threads could
                // both claim the same URL.
                lock (downloadingFiles){
                    if (!downloadingFiles.Contains(url)){
                        downloadingFiles.Add(url);
                    }
                    else if (repeat < 1){
                        success = true;
                    }
                }

                if (success){
                    // Polls every 100 ms until the owning call removes the URL. Nothing limits the
                    // wait, so a stalled owner blocks this thread until its request times out.
                    while (success){
                        App.Sleep(100);
                        lock (downloadingFiles){
                            success = downloadingFiles.Contains(url);
                        }
                    }

                    return File.Exists(file);
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Proxy = WebRequest.DefaultWebProxy;
                request.Timeout = 60000;
                request.AllowWriteStreamBuffering = false;
                response = request.GetResponse();
                Stream dataStream = response.GetResponseStream();
                using (FileStream fs = File.Open(file, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[4096];

                    int bytesRead;
                    while ((bytesRead = dataStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fs.Write(buffer, 0, bytesRead);
                    }
                    fs.Flush();
                }
                dataStream.Dispose();
                response.Close();
                success = true;
            }
            catch (Exception ex)
            {
                if (response != null) response.Close();
                // The first failure is not logged because the retry below will log it if it also
                // fails.
                success = false;
                if (repeat > 0){
                    Logging.LogEvent.Log.Error("DownloadUrl " + url + " - " + ex.Message);
                }
            }

            // Removes a partial file so that a later existence check cannot mistake it for a
            // finished download.
            if (!success && file != null){
                try{ File.Delete(file); }catch{}
            }

            // The key is kept through the retry, which finds it and goes on as its owner, so a
            // waiting caller sees the retry's file.
            if (success || repeat > 0){
                lock (downloadingFiles){
                    downloadingFiles.Remove(url);
                }
            }

            if (!success && repeat < 1){
                success = DownloadUrl(url, localFile, 1);
            }
            return success;
        }

        /// <summary>
        /// Same as DownloadUrl, but it maps a relative path to a remote root, keys the in-flight
        /// list on that path, and writes under "data" obscured.
        /// </summary>
        internal static bool Download(string filePath, int repeat = 0)
        {
            bool success = false;
            string file = null;
            if (String.IsNullOrEmpty(filePath) || HasParentSegment(filePath))
            {
                return success;
            }
            WebResponse response = null;
            try
            {
                string server = App.REMOTE_COURSESPATH[App.REMOTE_ACTIVE] + filePath;
                if (filePath.StartsWith("runtimes/runtime"))
                {
                    server = App.REMOTE_RUNTIMEPATH[App.REMOTE_ACTIVE] + filePath;
                }
                else if (filePath.StartsWith("dexwaycloud/"))
                {
                    server = App.REMOTE_RUNTIMEPATH[App.REMOTE_ACTIVE].Replace("/courses/", "/") + filePath;
                }

                string localPath = "data" + Path.DirectorySeparatorChar + filePath.Replace("/", Path.DirectorySeparatorChar.ToString());
                string fileName = localPath.Substring(localPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                file = System.IO.Path.Combine(FIO.GetStorageFolder(localPath, true), fileName);

                lock (downloadingFiles)
                {
                    if (!downloadingFiles.Contains(filePath))
                    {
                        downloadingFiles.Add(filePath);
                    }
                    else if (repeat < 1)
                    {
                        success = true;
                    }
                }

                if (success)
                {
                    while(success){
                        App.Sleep(100);
                        lock (downloadingFiles){
                            success = downloadingFiles.Contains(filePath);
                        }
                    }

                    return File.Exists(file);
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server);
                request.Proxy = WebRequest.DefaultWebProxy;
                request.Timeout = 60000;
                request.AllowWriteStreamBuffering = false;
                response = request.GetResponse();
                Stream dataStream = response.GetResponseStream();

                var keyPassword = Security.GetEncryptKey(file);

                using (FileStream fs = File.Open(file, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[4096];

                    int bytesRead;
                    int dataRead = 0;
                    while ((bytesRead = dataStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // .mp4 files are stored in plain form; every other file is XORed with a
                        // key tied to its path.
                        if (!file.EndsWith(".mp4")){
                            Security.XORBuffer(buffer, keyPassword, dataRead, bytesRead);
                        }
                        dataRead += bytesRead;
                        fs.Write(buffer, 0, bytesRead);
                    }
                    fs.Flush();
                }

                dataStream.Dispose();
                response.Close();
                success = true;
            }
            catch (Exception ex)
            {
                if (response != null) response.Close();
                success = false;
                if (repeat > 0)
                {
                    Logging.LogEvent.Log.Error("Download " + filePath + " - " + ex.Message);
                }
                
            }

            if (!success && file != null){
                try{ File.Delete(file); } catch { }
            }

            if (success || repeat > 0){
                lock (downloadingFiles){
                    downloadingFiles.Remove(filePath);
                }
            }

            if(!success && repeat < 1){
                success = Download(filePath, 1);
            }
            return success;
        }

        /// <summary>
        /// Returns the "name,crc" lines of a runtime index that need fetching: entries unknown on
        /// the device, entries whose stored crc differs, and entries that match but whose file is
        /// missing. A line without a crc gets "0"; a crc of "-1" skips the entry.
        /// </summary>
        internal static List<string> GetRuntimeFilesToDownload(string runtimeIdxFile, Runtime currentRuntime)
        {
            List<string> toReturn = new List<string>();
            string strFolder = "data" + Path.DirectorySeparatorChar + "runtimes" + Path.DirectorySeparatorChar + "runtime" + currentRuntime.Version + Path.DirectorySeparatorChar;
            IList<string> lines = FIO.GetLinesFromFile(strFolder + runtimeIdxFile);
            List<RuntimeFile> runtimeFilesOnDevice = currentRuntime.RuntimeFiles;

            foreach (string line in lines)
            {
                string[] fileCrc = line.Split(',');
                string fileName = fileCrc[0].Trim();
                string crc = "0";
                if (fileCrc.Length > 1){
                    crc = fileCrc[1].Trim();
                }

                if (!String.IsNullOrEmpty(fileName) && crc != "-1"){
                    RuntimeFile r = FindRuntimeFileByFileName(fileName, runtimeFilesOnDevice);
                    if (r != null){
                        if (r.Crc.Equals(crc)){
                            if (!FIO.FileExists(strFolder + fileName.Replace("/", Path.DirectorySeparatorChar.ToString()))){
                                toReturn.Add(fileName+","+crc);
                            }
                        }
                        else{
                            toReturn.Add(fileName + "," + crc);
                        }
                    }
                    else{
                        toReturn.Add(fileName + "," + crc);
                    }
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Finds the device entry whose Path matches exactly, case-sensitive. Returns null when
        /// there is no match or when the list is null, because the exception is swallowed.
        /// </summary>
        internal static RuntimeFile FindRuntimeFileByFileName(string fileName, List<RuntimeFile> runtimeFiles)
        {
            try
            {
                foreach (RuntimeFile runtimeFile in runtimeFiles)
                {
                    if (fileName.Equals(runtimeFile.Path))
                    {
                        return runtimeFile;
                    }
                }
            }
            catch { }
            return null;
        }
    }
}
