using System;
using System.Collections.Generic;
using WinDatabase;
using WinDatabase.Core;
using System.Linq;
using System.Xml.Serialization;

namespace BelroRex.DatabaseModels
{
    /// <summary>
    /// Representation of a row of downloads' table.
    /// Know how many files of a lesson has been downloaded to a device
    /// </summary>
    [Serializable]
    public class Downloads : PropertyChangedCore, IModel
    {
        #region Id
        /// <summary>
        /// The same column holds either a course id or a lesson activity id, so the meaning depends
        /// on the row's context.
        /// </summary>
        private long id;
        #endregion
        #region Propiedades
        /// <summary>
        /// Course: the CourseId
        /// Lesson: the ActivityId of the lesson
        /// </summary>
        public long Id { get => id; set => SetProperty(value, ref id); }
        #endregion
        #region Course Id
        private string course;
        #endregion
        #region Properties
        public string Course { get => course; set => SetProperty(value, ref course); }
        #endregion

        #region Lesson Title
        private string lesson;
        #endregion
        #region Lesson Properties
        public string Lesson { get => lesson; set => SetProperty(value, ref lesson); }
        #endregion
        #region Version
        private int version;
        #endregion

        /// <summary>
        /// Remark #197
        /// 
        /// State:
        /// 0: course
        /// >1: version
        /// </summary>
        public int Version { get => version; set => SetProperty(value, ref version); }


        #region Associated Number of Files to download
        /// <summary>
        /// contains files' and its versions
        /// </summary>
        [XmlIgnore]
        internal int CountFilesToDownload
        {
            // The counts are marked XmlIgnore because they are derived from DownloadFiles each
            // time they are read and are not serialized.
            get
            {
                // Each count returns 0 when the list is null, which the setter or the full
                // constructor can cause.
                if (downloadFiles == null)
                    return 0;
                return downloadFiles.Count;
            }
        }
        #endregion
        #region Associated Downloading Number of Downloading Files
        /// <summary>
        /// Check the downloading status
        /// </summary>
        [XmlIgnore]
        internal int CountDownloadingFiles
        {
            get
            {
                if (downloadFiles == null)
                    return 0;
                // Status 0 means still to be downloaded. For example, statuses {0, 200, 404, 0}
                // give 2 here.
                return downloadFiles.Where(df => df.Status == 0).Count();
            }
        }
        #endregion
        #region Associated Number of Downloaded Files
        /// <summary>
        /// Check the downloaded files
        /// </summary>
        [XmlIgnore]
        internal int CountDownloadedFiles
        {
            get
            {
                if (downloadFiles == null)
                    return 0;
                // For statuses {0, 200, 404, 0}, this gives 1.
                return downloadFiles.Where(df => df.Status == 200).Count();
            }
        }
        #endregion
        #region Associated Number of Downloading Errors
        /// <summary>
        /// Check the downloading errors.
        /// </summary>
        [XmlIgnore]
        internal int CountDownloadedErrors
        {
            get
            {
                if (downloadFiles == null)
                    return 0;
                // Any positive status other than 200 counts as an error; for {0, 200, 404, 0} this
                // gives 1. Negative statuses fall into none of the three counts.
                return downloadFiles.Where(df => df.Status > 0 && df.Status != 200).Count();
            }
        }
        #endregion

        #region Files to download
        /// <summary>
        /// Contains files to be downloaded
        /// contains files' and its versions
        /// </summary>
        List<DownloadFile> downloadFiles = new List<DownloadFile>();
        #endregion
        #region Properties
        /// <summary>
        /// The list is stored by reference, so changes made to a list after assigning it show up in
        /// the counts.
        /// </summary>
        public List<DownloadFile> DownloadFiles { get => downloadFiles; set => SetProperty(value, ref downloadFiles); }
        #endregion

        #region Constructor
        #region Empty
        /// <summary>
        /// Creates a default downloads instance.
        /// </summary>
        public Downloads() { }
        #endregion
        #region With Id
        /// <summary>
        /// Creates a downloads instance with the Id.
        /// </summary>
        /// <param name="id">Id Number</param>
        public Downloads(long id)
        {
            this.id = id;
        }
        #endregion
        #region With Id, course, lesson and files
        /// <summary>
        /// Creates a downloads instance with the parameters specified.
        /// </summary>
        /// <param name="id">the CourseId or the ActivityId of the lesson</param>
        /// <param name="course">course Id</param>
        /// <param name="lesson">lesson Title</param>
        /// <param name="downloadFiles">files to be downloaded</param>
        public Downloads(long id, string course, string lesson, List<DownloadFile> downloadFiles)
        {
            this.id = id;
            this.course = course;
            this.lesson = lesson;
            // The caller's list is kept by reference and may be null; the counters allow for a
            // null list.
            this.downloadFiles = downloadFiles;
        }
        #endregion
        #endregion
    }
}
