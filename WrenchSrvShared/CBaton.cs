using System.Collections.Generic;

namespace WrenchSrvShared
{
    /// <summary>
    /// Carries the state of one request through the business logic
    /// </summary>
    public class CBaton
    {
        #region public variables
        /// <summary>
        /// Messages for the caller
        /// </summary>
        public List<string> Alert = new List<string>();
        /// <summary>
        /// Database manager of this request
        /// </summary>
        public CDBManager oDBM = new CDBManager();
        /// <summary>
        /// Login name of the user who makes the request
        /// </summary>
        public string msLoginName = string.Empty;
        /// <summary>
        /// Server that the user is logged in to
        /// </summary>
        public int iServerId = -1;
        #endregion
    }
}
