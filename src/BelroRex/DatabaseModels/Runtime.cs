using System;
using System.Collections.Generic;
using WinDatabase;
using WinDatabase.Core;

namespace BelroRex.DatabaseModels
{
    /// <summary>
    /// Representation of a row of runtimes' table.
    /// Contains the runtime version and its files
    /// </summary>
    [Serializable]
    public class Runtime : PropertyChangedCore, IModel
    {
        #region Id
        private long id;
        #endregion
        #region Properties
        /// <summary>
        /// Identifier of the runtime
        /// </summary>
        public long Id { get => id; set => SetProperty(value, ref id); }
        #endregion

        #region Version
        /// <summary>
        /// Stored as a short, so a version must fit in -32768 to 32767.
        /// </summary>
        private short version;
        #endregion

        #region Version
        /// <summary>
        /// Runtime version
        /// </summary>
        public short Version { get => version; set => SetProperty(value, ref version); }
        #endregion

        #region Associated Files Number
        /// <summary>
        /// Runtime files
        /// </summary>
        List<RuntimeFile> runtimeFiles = new List<RuntimeFile>();
        #endregion
        #region Runtime files
        /// <summary>
        /// Contains runtime files
        /// </summary>
        public List<RuntimeFile> RuntimeFiles { get => runtimeFiles; set => SetProperty(value, ref runtimeFiles); }
        #endregion

        #region Constructor
        #region Empty
        /// <summary>
        /// Creates a default runtimes instance.
        /// </summary>
        public Runtime() { }
        #endregion
        #region With Id
        /// <summary>
        /// Creates a runtimes instance with the Id.
        /// </summary>
        /// <param name="id">Id Number</param>
        public Runtime(long id)
        {
            // Only the id is set; RuntimeFiles stays the empty list created at the field.
            this.id = id;
        }
        #endregion
        #region With Id, version and files
        /// <summary>
        /// Creates a runtimes instance with the parameters specified.
        /// </summary>
        /// <param name="id">the Id of the runtime</param>
        /// <param name="version">runtime version</param>
        /// <param name="runtimeFiles">runtime files</param>
        public Runtime(long id, short version, List<RuntimeFile> runtimeFiles)
        {
            this.id = id;
            this.version = version;
            // The caller's list is kept by reference; passing null replaces the default empty list
            // with null.
            this.runtimeFiles = runtimeFiles;
        }
        #endregion
        #endregion
    }
}
