/*
 * Holds a batch of files to fetch and downloads them one after another on a background task. Add
 * queues entries with Status 0 under a lock on the list. Start works from a copy of the list and
 * sets each entry to 200 or 490 as it finishes, while consumers call GetFirstDownloadedFile to
 * take finished entries out and IsAnyError to detect failures.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BelroRex.DatabaseModels;

namespace BelroRex
{
    class DownloadFiles
    {
        List<DownloadFile> downloadingFiles;
        internal DownloadFiles()
        {
            downloadingFiles = new List<DownloadFile>();
        }
        internal List<DownloadFile> DownloadingFiles
        {
            get { return downloadingFiles; }
            // Replacing the list also changes the object that later calls lock on.
            set { downloadingFiles = value; }
        }
        //--------------------------------------------------------------------
        internal DownloadFile Add(string file, string version)
        {
            DownloadFile downloadFile = new DownloadFile(file, version, 0);
            lock (downloadingFiles)
            {
                downloadingFiles.Add(downloadFile);
            }
            return downloadFile;
        }
        //--------------------------------------------------------------------
        internal DownloadFile GetFirstDownloadedFile(bool firstProcessed=false)
        {
            DownloadFile downloadFile = null;
            lock (downloadingFiles)
            {
                for (int k = 0; k < downloadingFiles.Count; k++)
                {
                    DownloadFile it = downloadingFiles[k];
                    // Without firstProcessed, only completed (200) entries are taken; with it, any
                    // positive Status, including a 490 failure, qualifies. Removing inside the
                    // loop is sound because the loop breaks at once.
                    if (it.Status == 200 || (firstProcessed && it.Status>0))
                    {
                        downloadFile = it;
                        downloadingFiles.Remove(it);
                        break;
                    }
                }
            }
            return downloadFile;
        }
        //--------------------------------------------------------------------
        internal bool IsAnyError
        {
            get
            {
                lock (downloadingFiles)
                {
                    foreach (DownloadFile downloadFile in downloadingFiles)
                    {
                        // Pending (0) and negative statuses do not count; only positive values
                        // other than 200, such as 490, do.
                        if (downloadFile.Status > 0 && downloadFile.Status != 200)
                            return true;
                    }
                    return false;
                }
            }
        }
        //--------------------------------------------------------------------
        internal void Start()
        {
            Task.Run(() =>
            {
                List<DownloadFile> newDownloadFiles = new List<DownloadFile>();
                // Copying under the lock lets the downloads run without holding it; entries added
                // after this point are not fetched by this run.
                lock (downloadingFiles)
                {
                    foreach (DownloadFile it in downloadingFiles)
                        newDownloadFiles.Add(it);
                }
                foreach (DownloadFile dfile in newDownloadFiles)
                {
                    // Cancelling ends the loop and leaves the remaining entries' Status untouched.
                    if (App.IsCanceling)
                        return;
                    if (ContentDownloader.Download(dfile.File))
                    {
                        dfile.Status = 200;
                    }
                    else if (dfile.File.EndsWith(".js") && dfile.File.Contains("/vocon")) // Si no existiera el fichero de script VOCODE no marca error, se generará en tiempo de ejecucion
                        dfile.Status = 200;
                    else
                        dfile.Status = 490; // error
                }
            });
        }

    }
}
