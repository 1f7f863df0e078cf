/*
 * Pairs a content file's crc string with its path as a serializable value object. Its properties
 * assign their fields directly, without SetProperty.
 */
using System;

namespace BelroRex.DatabaseModels
{
    /// <summary>
    /// Archivo de contenido con su crc y ruta
    /// </summary>
    [Serializable]
    public class ContentFile {
        #region Constructor
        /// <summary>
        /// Leaves both crc and path null.
        /// </summary>
        public ContentFile() { }
        public ContentFile(string crc, string path)
        {
            this.crc = crc;
            this.path = path;
        }
        #endregion
        #region crc
        private string crc;
        #endregion
        public string Crc { get => crc; set => crc = value; }
        #region Path
        private string path;
        #endregion
        public string Path { get => path; set => path = value; }
    }

}
