using Android.Runtime;
using System;
using System.Linq;
using WinDatabase;
using WinDatabase.Core;
using BelroRex.Utils;

namespace BelroRex.DatabaseModels
{
    /// <summary>
    /// Object that represents the command and its response
    /// </summary>
    [Serializable]
    [Preserve(AllMembers = true)]
    public class Response : PropertyChangedCore, IModel
    {
        #region Id
        private long id;
        #endregion

        /// <summary>
        /// Identifier of object in order to be differentiated from another data to move
        /// </summary>
        public long Id { get => id; set => SetProperty(value, ref id); }

        #region Command
        private string command;
        #endregion

        /// <summary>
        /// Command, in hexadecimal and encrypted, that has been executed by runtime within course content
        /// </summary>
        public string Command { get => command; set => SetProperty(value, ref command); }
        #region GetCommand
        /// <summary>
        /// Gets de command which private member is a string
        /// that is encrypted and codified in hexadecimal.
        /// In case that the command begins with the server
        /// get the command itself. 
        /// </summary>
        /// <param name="server">Server to know if is an old command</param>
        /// <returns>Command</returns>
        internal string GetCommand(string server)
        {
            // A command that starts with the server text is returned as it is, without decrypting.
            // This check throws if command or server is null.
            if (command.StartsWith(server))
                return command;
            string res = "";
            // Decryption failures are swallowed and leave res empty, so the fallback below handles
            // them.
            try
            {
                res = Security.DecryptAndDeHex(command);
            }
            catch { }
            // If decryption fails or yields empty text, the stored command is returned unchanged.
            // For example, a stored plain command comes back as it was.
            if (string.IsNullOrEmpty(res))
                res = command;
            return res;
        }
        #endregion
        #region SetCommand
        /// <summary>
        /// Sets de command string, encrypting and converting 
        /// the command to hexadecimal.
        /// </summary>
        /// <param name="cmd">String to encrypt and hexadecimal format</param>
        internal void SetCommand(string cmd)
        {
            // Goes through the Command property, so the encrypted value raises a change
            // notification.
            Command = Security.EncryptAndHex(cmd);
        }
        #endregion
        #region Respond
        private string respond;
        #endregion
        /// <summary>
        /// Respond of the query, in hexadecimal & encrypted, with the post content within course server's response
        /// </summary>
        public string Respond { get => respond; set => SetProperty(value, ref respond); }
        #region GetResponse
        /// <summary>
        /// Gets the response which private member is a string
        /// that is encrypted and codified in hexadecimal.
        /// In case that the response begins with LMS.Return
        /// gets the responde itself.
        /// </summary>
        /// <returns>Response</returns>
        internal string GetResponse()
        {
            // A response that already starts with "LMS.Return(" is returned as stored, without
            // decrypting. A null respond throws here.
            if (respond.StartsWith("LMS.Return("))
                return respond;
            
            string res = "";
            // Unlike GetCommand, a failed or empty decryption returns an empty string, not the
            // stored value.
            try
            {
                res = Security.DecryptAndDeHex(respond);
            }
            catch { }
            return res;
        }
        #endregion
        #region SetResponse
        /// <summary>
        /// Sets the response string, encrypting and converting
        /// the response to hexadecimal.
        /// </summary>
        /// <param name="resp">Response of the command executed</param>
        internal void SetResponse(string resp)
        {
            // The hash is taken from the plain response before encryption, so equal responses can
            // be matched by Hash whatever the encrypted text is.
            Hash = Security.ComputeMD5(resp);
            Respond = Security.EncryptAndHex(resp);
        }
        #endregion

        #region Hash
        private string hash;
        #endregion
        /// <summary>
        /// Calculate the hash in order to figure out two responses by hash rather than by response itself
        /// </summary>
        public string Hash { get => hash; set => SetProperty(value, ref hash); }

        #region Constructor
        #region Empty
        /// <summary>
        /// Creates a response empty instance. 
        /// Sets the default identifier.
        /// </summary>
        public Response() { }
        #endregion
        #region With id
        /// <summary>
        /// Creates a response instance. 
        /// Sets the identifier.
        /// </summary>
        /// <param name="id">identifier</param>
        public Response(long id)
        {
            this.id = id;
        }
        #endregion
        #region With id, command and respond 
        /// <summary>
        /// Respond
        /// </summary>
        /// <param name="id">identifier</param>
        /// <param name="command">command executed in API</param>
        /// <param name="respond">response encrpted and codified</param>
        /// <param name="hash">hash of the response unencrypted</param>
        public Response(long id, string command, string respond, string hash)
        {
            // This constructor stores command and respond as given, without encrypting them and
            // without computing the hash. The caller must pass values that are already encrypted,
            // along with the matching hash.
            this.id = id;
            this.command = command;
            this.respond = respond;
            this.hash = hash;
        }
        #endregion
        #endregion
    }
}
