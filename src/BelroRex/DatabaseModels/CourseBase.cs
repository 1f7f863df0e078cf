/*
 * Serializable course base model holding an id, a code and two lists, one of libraries and one of
 * content files. Every setter goes through the inherited SetProperty. Both lists start empty
 * rather than null, but their setters accept any value, null included.
 */
using System;
using System.Collections.Generic;

using WinDatabase.Core;
using WinDatabase;

namespace BelroRex.DatabaseModels {
    /// <summary>
    /// Clase Course Base
    /// </summary>
    [Serializable]
    public class CourseBase : PropertyChangedCore, IModel {
        #region ID
        private long id;
        #endregion
        #region Codigo
        private string code;
        #endregion

        #region Propiedades
        public long Id { get => id; set => SetProperty(value, ref id); }
        public string Code { get => code; set => SetProperty(value, ref code); }
        #endregion

        List<Library> libraries = new List<Library>();
        /// <summary>
        /// Adding to or removing from the returned list changes it in place without calling this
        /// setter; only replacing the whole list goes through SetProperty.
        /// </summary>
        public List<Library> Libraries { get => libraries; set => SetProperty(value, ref libraries); }

        #region contentFiles
        List<ContentFile> contentFiles = new List<ContentFile>();
        #endregion
        #region Propiedades
        /// <summary>
        /// Contenido para descarga
        /// </summary>
        public List<ContentFile> ContentFiles { get => contentFiles; set => SetProperty(value, ref contentFiles); }
        #endregion

        #region Constructor
        /// <summary>
        /// Code stays null, while both lists keep their empty initial instances.
        /// </summary>
        public CourseBase() { }
        public CourseBase(long id) {
            this.id = id;
        }
        public CourseBase(long id, string code) {
            this.id = id;
            this.code = code;
        }
        #endregion
    }
}
