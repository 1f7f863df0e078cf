using System.Collections.Generic;
using System.Threading.Tasks;
using WIN_DB_ = BelroRex.DatabaseModels;

namespace BelroRex
{
    class DownloadFiles
    {
        List<WIN_DB_.DownloadFile> downloadingFiles;
        internal DownloadFiles()
        {
            downloadingFiles = new List<WIN_DB_.DownloadFile>();
        }
        internal List<WIN_DB_.DownloadFile> DownloadingFiles
        {
            get { return downloadingFiles; }
            set { downloadingFiles = value; }
        }
        //--------------------------------------------------------------------
        internal WIN_DB_.DownloadFile Add(string file, string version)
        {
            // New entries start with status 0, meaning not yet processed.
            WIN_DB_.DownloadFile downloadFile = new WIN_DB_.DownloadFile(file, version, 0);
            lock (downloadingFiles)
            {
                downloadingFiles.Add(downloadFile);
            }
            return downloadFile;
        }
        //--------------------------------------------------------------------
        internal WIN_DB_.DownloadFile GetFirstDownloadedFile(bool firstProcessed=false)
        {
            WIN_DB_.DownloadFile downloadFile = null;
            lock (downloadingFiles)
            {
                for (int k = 0; k < downloadingFiles.Count; k++)
                {
                    WIN_DB_.DownloadFile it = downloadingFiles[k];
                    // By default only successful files (200) are taken. With firstProcessed, any
                    // processed file counts, including errors; canceled files (-1) never count.
                    // The match is removed from the list.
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
                    foreach (WIN_DB_.DownloadFile downloadFile in downloadingFiles)
                    {
                        // Only positive non-200 statuses count as errors, so pending (0) and
                        // canceled (-1) files are ignored.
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
                // Works on a snapshot so the lock is not held during downloads. Files added later
                // are not processed by this run.
                List<WIN_DB_.DownloadFile> newDownloadFiles = new List<WIN_DB_.DownloadFile>();
                lock (downloadingFiles)
                {
                    foreach (WIN_DB_.DownloadFile it in downloadingFiles)
                        newDownloadFiles.Add(it);
                }
                foreach (WIN_DB_.DownloadFile dfile in newDownloadFiles)
                {
                    // On cancel the run stops, and the remaining files keep their current status.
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
