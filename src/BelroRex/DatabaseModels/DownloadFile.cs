using System;
using Android.Runtime;

namespace BelroRex.DatabaseModels
{
    /// <summary>
    /// Association between download files and its versions to be added to downloads' table.
    /// Files are version files.
    /// </summary>
    [Serializable]
    [Preserve(AllMembers = true)]
    public class DownloadFile
    {
        #region Associated Files
        string file;
        #endregion
        #region Proporties
        /// <summary>
        /// Associated file
        /// </summary>
        public string File { get => file; set => file = value; }
        #endregion

        #region Associated Version
        string version;
        #endregion
        #region Proporties
        /// <summary>
        /// Associated version
        /// </summary>
        public string Version { get => version; set => version = value; }
        #endregion

        #region Associated Status
        #region Private statuses variable
        int status;
        #endregion
        #region Proporties
        /// <summary>
        /// States
        /// Downloading process.
        /// 0: to be downloaded.
        /// 200: downloaded.
        /// Other; download errors.
        /// </summary>
        public int Status { get => status; set => status = value; }
        #endregion
        #endregion

        #region Constructors
        public DownloadFile() { }
        /// <summary>
        /// The status defaults to 0, so a file built without one counts as still to be downloaded
        /// in the Downloads counters.
        /// </summary>
        public DownloadFile(string file, string version, int status = 0)
        {
            // The fields are assigned directly, so these plain fields raise no change
            // notification; this class has none.
            this.file = file;
            this.version = version;
            this.status = status;
        }
        #endregion 
    }
}
