/*
 * Holds one account record as a serializable model with eleven private fields, each exposed by a
 * property whose setter goes through the inherited SetProperty. The three constructors write the
 * fields directly, so building an instance never passes through SetProperty; only later property
 * assignments do. Any field a constructor does not set keeps its default of zero, false or null.
 */
using System;

using WinDatabase.Core;
using WinDatabase;

namespace BelroRex.DatabaseModels
{
    [Serializable]
    public class Account : PropertyChangedCore, IModel
	{
        #region ID
        private long id;
        #endregion
        #region LicenseId
        private int licenseId;
        #endregion
        #region SiteId
        private int siteId;
        #endregion
        #region Server
        private string server;
        #endregion
        #region SessionToken
        private string session;
        #endregion
        #region UserId (Username)
        private string userId;
        #endregion
        #region UserName (Synolor Number)
        private string userName;
        #endregion
        #region Password
        private string password;
        #endregion
        #region UserFullName
        private string userFullName;
        #endregion
        #region ShowLessonStatusInfo
        private bool showLessonStatusInfo;
        #endregion

        #region Last synchronization expressed in ticks
        private long lastSynchronized;
        #endregion

        #region Constructor
        #region Empty
        /// <summary>
        /// Leaves every field at its default, so the string properties read as null until they are
        /// assigned.
        /// </summary>
        public Account() { }
        #endregion
        #region With ID
        /// <summary>
        /// Sets only the key; every other field stays at zero, false or null.
        /// </summary>
        public Account(long id)
        {
            this.id = id;
        }
        #endregion
        #region Full Account
        /// <summary>
        /// Arguments map to fields by position. Seven of them are strings, so swapping two still
        /// compiles but stores each value in the wrong field.
        /// </summary>
        public Account(long id, int licenseId, int siteId, string server, string session, string userId, string userName, string password, string userFullName, bool showLessonStatusInfo, long lastSynchronized)
        {
            this.id = id;
            this.licenseId = licenseId;
            this.siteId = siteId;
            this.server = server;
            this.session = session;
            this.userId = userId;
            this.userName = userName;
            this.password = password;
            this.userFullName = userFullName;
            this.showLessonStatusInfo = showLessonStatusInfo;
            this.lastSynchronized = lastSynchronized;
        }
        #endregion
        #endregion

        #region Propiedades
        /// <summary>
        /// Every setter below hands the new value and the backing field to SetProperty instead of
        /// assigning the field itself.
        /// </summary>
        public long Id { get => id; set => SetProperty(value, ref id); }
        public int LicenseId { get => licenseId; set => SetProperty(value, ref licenseId); }
        public int SiteId { get => siteId; set => SetProperty(value, ref siteId); }
        public string Server { get => server; set => SetProperty(value, ref server); }
        public string Session { get => session; set => SetProperty(value, ref session); }
        public string UserId { get => userId; set => SetProperty(value, ref userId); }
        public string UserName { get => userName; set => SetProperty(value, ref userName); }
        public string Password { get => password; set => SetProperty(value, ref password); }
        public string UserFullName { get => userFullName; set => SetProperty(value, ref userFullName); }
        public bool ShowLessonStatusInfo { get => showLessonStatusInfo; set => SetProperty(value, ref showLessonStatusInfo); }
        /// <summary>
        /// Stays zero unless the full constructor or this setter supplies a value.
        /// </summary>
        public long LastSynchronized { get => lastSynchronized; set => SetProperty(value, ref lastSynchronized); }
        #endregion
    }
}
