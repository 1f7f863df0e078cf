/*
 * Serializable pair of a runtime file's crc and path. Its properties assign their fields directly;
 * the empty constructor leaves both fields null.
 */
using System;

namespace BelroRex.DatabaseModels
{
    /// <summary>
    /// A runtime file with its crc and path.
    /// </summary>
    [Serializable]   
    public class RuntimeFile {
        public RuntimeFile() { }
        public RuntimeFile(string crc, string path)
        {
            this.crc = crc;
            this.path = path;
        }

        #region CRC
        private string crc;
        #endregion
        public string Crc { get => crc; set => crc = value; }
        #region Path
        private string path;
        #endregion
        public string Path { get => path; set => path = value; }
    }
}
