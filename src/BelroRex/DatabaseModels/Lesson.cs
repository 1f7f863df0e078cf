using System;
using System.Linq;
using System.Xml.Serialization;

using WinDatabase.Core;
using WinDatabase;

namespace BelroRex.DatabaseModels 
{
    /// <summary>
    /// Representation of a row of Lessons' table.
    /// </summary>
    [Serializable]
    public class Lesson : PropertyChangedCore, IModel 
    {
        #region Primary
        #region ID
        /// <summary>
        /// Every property below goes through SetProperty, so changes made after construction go
        /// through the base class notification.
        /// </summary>
        private long id;
        #endregion

        #region Primary properties
        /// <summary>
        /// LessonId which is a combination of courseId and lessonId named Identifier within API
        /// </summary>
        public long Id { get => id; set => SetProperty(value, ref id); }
        #endregion

        #region Course Activity ID
        private long courseActivityId;
        #endregion

        /// <summary>
        /// Course activity identifier
        /// </summary>
        public long CourseActivityId { get => courseActivityId; set => SetProperty(value, ref courseActivityId); }

        #region Enrolment Activity ID
        private long enrolmentActivityId;
        #endregion

        /// <summary>
        /// Enrolment activity identifier
        /// </summary>
        public long EnrolmentActivityId { get => enrolmentActivityId; set => SetProperty(value, ref enrolmentActivityId); }

        #region Enrolment ID
        private long enrolmentId;
        #endregion

        /// <summary>
        /// EnrolmentId which is a combination of courseActivityId and enrollmentActivityId 
        /// </summary>
        public long EnrolmentId { get => enrolmentId; set => SetProperty(value, ref enrolmentId); }

        #region Title
        private string title;
        #endregion

        /// <summary>
        /// Name of the lesson; the title within API
        /// </summary>
        public string Title { get => title; set => SetProperty(value, ref title); }

        #region Course
        private string course;
        #endregion

        /// <summary>
        /// The operating system course folder where its associated lessons are temporarily available to follow
        /// </summary>
        public string Course { get => course; set => SetProperty(value, ref course); }

        #region CourseBase
        private string courseBase;
        #endregion
        /// <summary>
        /// The associated course base for #155
        /// </summary>
        public string CourseBase { get => courseBase; set => SetProperty(value, ref courseBase); }
        #endregion

        #region DC_CourseBase
        /// <summary>
        /// This is stored separately from CourseBase; the code does not derive one from the other.
        /// </summary>
        private string dc_course;
        #endregion
        /// <summary>
        /// The associated course base for dc for #155
        /// </summary>
        public string DC_Course { get => dc_course; set => SetProperty(value, ref dc_course); }

        #region AvailableOffline
        private bool availableOffline;
        #endregion
        /// <summary>
        /// Specific #163
        /// </summary>
        public bool AvailableOffline { get => availableOffline; set => SetProperty(value, ref availableOffline); }

        #region Credit
        private bool credit;
        #endregion
        /// <summary>
        /// If the lesson is a credit or non-credit; the credit within API
        /// </summary>
        public bool Credit { get => credit; set => SetProperty(value, ref credit); }

        #region LastAccess
        private long lastAccess;
        #endregion
        /// <summary>
        /// When lesson has been accessed for the last time.
        /// </summary>
        public long LastAccess { get => lastAccess; set => SetProperty(value, ref lastAccess); }

        #region LessonNumber
        private int lessonNumber;
        #endregion
        /// <summary>
        /// If applicable, the number of the lesson within a course; the lessonNumber within API
        /// </summary>
        public int LessonNumber { get => lessonNumber; set => SetProperty(value, ref lessonNumber); }

        #region LessonBase
        private string lessonBase;
        #endregion
        /// <summary>
        /// The operating system folder where its associated contents are available; the lessonBase within API
        /// </summary>
        public string LessonBase { get => lessonBase; set => SetProperty(value, ref lessonBase); }

        #region LessonLocation
        private string lessonLocation;
        #endregion
        /// <summary>
        /// Indicates the exact learning point of the lesson indicated by the occurrence of LMSSetBookmark; the lessonLocation within API
        /// </summary>
        public string LessonLocation { get => lessonLocation; set => SetProperty(value, ref lessonLocation); }

        #region LessonStatus
        private string lessonStatus;
        #endregion
        /// <summary>
        /// Indicates progress information - e.g. complete, incomplete - for the lesson; the lessonStatus within API
        /// </summary>
        public string LessonStatus { 
            // The status is stored as free text; the code checks no value against a fixed set.
            get => lessonStatus; 
            set => SetProperty(value, ref lessonStatus);
        }

        /// <summary>
        /// Nothing here copies LessonStatus into this backup; callers must set it before changing
        /// the status if they want to compare the two.
        /// </summary>
        private string oldLessonStatus;
        /// <summary>
        /// Backup lesson status in order to recognize if activity has been completed or failed
        /// </summary>
        public string OldLessonStatus { get => oldLessonStatus; set => SetProperty(value, ref oldLessonStatus); }

        #region OrderId
        private int orderId;
        #endregion
        /// <summary>
        /// Reference to the lesson in the course order. The lesson index within the curriculum; the orderId within API
        /// </summary>
        public int OrderId { get => orderId; set => SetProperty(value, ref orderId); }
        #region Parameters
        private string parameters;
        #endregion
        /// <summary>
        /// Relevant for CmiExchange API #127
        /// 
        /// This pramater is used to combine parameters previously added to CourseBase db.
        /// Since it is not possible to get access to the application when network is not available to download additional information: p1, p2 and exe file
        /// </summary>
        public string Parameters { get => parameters; set => SetProperty(value, ref parameters); }
        #region Runtime
        /// <summary>
        /// This is a short, not a bool, so values other than 0 and 1 can be stored.
        /// </summary>
        private short runtime;
        #endregion
        /// <summary>
        /// If runtime is supported
        /// </summary>
        public short Runtime { get => runtime; set => SetProperty(value, ref runtime); }
        #region ScoreRaw
        /// <summary>
        /// Stored as a short, so a score must fit in -32768 to 32767.
        /// </summary>
        private short scoreRaw;
        #endregion
        /// <summary>
        /// The score of the lesson; the scoreRaw within API
        /// </summary>
        public short ScoreRaw { get => scoreRaw; set => SetProperty(value, ref scoreRaw); }
        #region SessionTime
        private string sessionTime;
        #endregion
        /// <summary>
        /// The time spent from the last launch of the lesson to its further close; the sessionTime within API
        /// </summary>
        public string SessionTime { 
            // An unset or empty session time reads as "00:00:00", so the getter never returns null
            // or empty even when the stored field is. Writing that value back stores the literal
            // text.
            get => string.IsNullOrEmpty(sessionTime) ? "00:00:00" : sessionTime; 
            set => SetProperty(value, ref sessionTime); 
        }

        #region IsSynchronized
        /// <summary>
        /// This defaults to false, so a newly built lesson counts as not yet synchronized.
        /// </summary>
        private bool isSynchronized;
        #endregion
        /// <summary>
        /// Lesson state
        /// true: Already synchronized
        /// false: Modified for the last time; status, location or time spent
        /// </summary>
        public bool IsSynchronized { get => isSynchronized; set => SetProperty(value, ref isSynchronized); }

        #region TotalTime
        private string totalTime;
        #endregion
        /// <summary>
        /// Indicates total time spent for all attempts for the lesson; the totalTime within API
        /// </summary>
        public string TotalTime { get => totalTime; set => SetProperty(value, ref totalTime); }

        #region Host
        private string host;
        #endregion

        /// <summary>
        /// Host
        /// </summary>
        public string Host { get => host; set => SetProperty(value, ref host); }

        #region Constructor
        #region Empty
        /// <summary>
        /// Creates a generic lesson
        /// </summary>
        public Lesson() { }
        #endregion
        #region With parameters
        /// <summary>
        /// Creates a lesson with parameters.
        /// </summary>
        /// <param name="id">Lesson Activity Id or Identifier</param>
        public Lesson(long id) {
            // Only the id is set; all other fields keep their defaults until assigned.
            this.id = id;
        }
        #endregion
        #endregion
    }
}
