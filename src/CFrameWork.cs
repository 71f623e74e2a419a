using System;
using WrenchSrvShared;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Text;

namespace WrenchBizLogic
{
    public class CFrameWork
    {
        private CBaton oBaton;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="roBaton"></param>

        public CFrameWork(ref CBaton roBaton)
        {
            this.oBaton = roBaton;
        }

        /// <summary>
        /// Get Genelogoy details
        /// </summary>
        /// <param name="iSpecifier">1 for Geno Object, 2 for Geno Key</param>
        /// <param name="iValue">Geno Object/Geno Key ID</param>
        /// <param name="rdsGenealogy">Data Set Reference to get the Genology details</param>
        /// <param name="rsMsg">Error/Alert Messages to be displayed</param>
        /// <returns></returns>
        public int GetGeneologyList(int iSpecifier, int iValue, ref DataSet rdsGenealogy, ref List<string> rsMsg)
        {
            int liRetVal = -1;
            StringBuilder lsbSQLStatement = null;
            CDBManager loDBM = null;

            try
            {
                lsbSQLStatement = new StringBuilder();
                lsbSQLStatement.Append("WITH GENEALOGY_LIST (PARENT_GENO_KEY,GENO_KEY) AS (");

                switch (iSpecifier)
                {
                    case (int)CEnum.GenoSpecifier.GENO_OBJECT:
                        // With the object specifier, only rows with LEVEL_NUMBER above -1 seed the
                        // walk. With the key specifier, the single key is the seed.
                        lsbSQLStatement.Append("SELECT PARENT_GENO_KEY,GENO_KEY FROM GENEALOGY WHERE LEVEL_NUMBER > -1 AND OBJECT=" + iValue);
                        break;
                    case (int)CEnum.GenoSpecifier.GENO_KEY:
                        lsbSQLStatement.Append("SELECT PARENT_GENO_KEY,GENO_KEY FROM GENEALOGY WHERE GENO_KEY=" + iValue);
                        break;
                    default:
                        // Any other specifier throws before the query runs. The catch turns that
                        // into -1 with the message in both lists.
                        throw (new ArgumentException("Invalid Specifier"));
                }

                lsbSQLStatement.Append(" UNION ALL ");
                lsbSQLStatement.Append("SELECT GENEALOGY.PARENT_GENO_KEY ,GENEALOGY.GENO_KEY FROM GENEALOGY INNER JOIN GENEALOGY_LIST ");
                lsbSQLStatement.Append("ON GENEALOGY_LIST.GENO_KEY= GENEALOGY.PARENT_GENO_KEY )");
                // The inner join with DP_LEVEL_DOC drops keys that have no DP_LEVEL_DOC row.
                // DISTINCT removes keys reached more than once.
                lsbSQLStatement.Append("SELECT DISTINCT GENEALOGY.GENO_KEY,GENEALOGY.PARENT_GENO_KEY,GENEALOGY.LEVEL_DESCRIPTION,GENEALOGY.LVL_CODE_DISP_STRING,SHEET_SIZE_ID,GENO_CORRES FROM (GENEALOGY_LIST INNER JOIN GENEALOGY ON GENEALOGY_LIST.GENO_KEY = GENEALOGY.GENO_KEY) INNER JOIN DP_LEVEL_DOC ON GENEALOGY.GENO_KEY= DP_LEVEL_DOC.GENO_KEY");
                loDBM = new CDBManager();
                rdsGenealogy = loDBM.GetData(lsbSQLStatement.ToString());
                liRetVal = 1;
            }
            catch (Exception ex)
            {
                // Errors are reported twice: to the shared oBaton.Alert list and to the caller's
                // rsMsg.
                oBaton.Alert.Add(ex.Message);
                oBaton.Alert.Add("<STACKTRACE>" + ex.StackTrace.ToString());
                rsMsg.Add(ex.Message);
                rsMsg.Add("<STACKTRACE>" + ex.StackTrace.ToString());
            }
            finally
            {
                loDBM = null;
                lsbSQLStatement = null;
            }
            return liRetVal;
        }

        /// <summary>
        /// Get Server Name ,Server URL,Vault Path and Alternate Server URL for a given Server
        /// </summary>
        /// <param name="iServerId">Server Id of the Server</param>
        /// <param name="rsServerName"> Name of the Server</param>
        /// <param name="rsServerURL">Server Address</param>
        /// <param name="rsAlternateServerURL">Alternate Server Address</param>
        /// <param name="rsVaultPath">Server Vault Path</param>
        /// <param name="rlError">List of Error/Alert Messages</param>
        /// <returns>1 :Success,-1 :Failure</returns>
        public int GetServerDetails(int iServerId, ref string rsServerName, ref string rsServerURL, ref string rsAlternateServerURL, ref string rsVaultPath, ref List<string> rlError)
        {
            string lsSQL;
            int liRetVal = -1;
            DataSet ldsServerList = null;
            CDBManager loDBM;

            try
            {
                lsSQL = "SELECT SERVER_DESC, SERVER_URL, SERVER_VAULT_PATH, ALTERNATE_SERVER_URL FROM SERVER_MST WHERE SERVER_ID = " + iServerId;
                loDBM = new CDBManager();
                ldsServerList = loDBM.GetData(lsSQL);
                rsServerURL = ldsServerList.Tables[0].Rows[0]["SERVER_URL"].ToString().Trim();
                rsAlternateServerURL = ldsServerList.Tables[0].Rows[0]["ALTERNATE_SERVER_URL"].ToString().Trim();
                rsVaultPath = ldsServerList.Tables[0].Rows[0]["SERVER_VAULT_PATH"].ToString().Trim();
                if (!rsVaultPath.Equals(string.Empty))
                {
                    // A non-empty vault path always ends with a backslash, e.g. "D:\Vault" becomes
                    // "D:\Vault\". An empty path stays empty.
                    if (!rsVaultPath[rsVaultPath.Length - 1].ToString().Equals("\\"))
                    {
                        rsVaultPath = rsVaultPath + "\\";
                    }
                }
                // The name is assigned after the URLs. A caller that passes one variable for
                // several of these gets the name.
                rsServerName = ldsServerList.Tables[0].Rows[0]["SERVER_DESC"].ToString().Trim();
                liRetVal = 1;
            }
            catch (Exception ex)
            {
                rlError.Add(ex.Message);
                rlError.Add("<STACKTRACE>" + ex.StackTrace.ToString());
            }
            finally
            {
                ldsServerList = null;
                loDBM = null;
            }

            return liRetVal;
        }

        /// <summary>
        /// Function to get list of servers available
        /// </summary>
        /// <param name="dsServerList"> Reference parameter to hold the server list</param>
        /// <param name="rlError">List of Error/Alert Messages</param>
        /// <returns>int :Returns 1 for success and -1 for failure</returns>
        public int GetServerList(ref DataSet dsServerList, ref List<string> rlError)
        {
            string lsSQL;
            int liRetVal = -1;
            CDBManager loDBM;

            try
            {
                // Disabled servers are left out, while GetServerDetails still reads them by id.
                lsSQL = "SELECT SERVER_ID,SERVER_DESC, SERVER_URL,REMARKS, SERVER_VAULT_PATH, ALTERNATE_SERVER_URL FROM SERVER_MST WHERE DISABLED=0";
                loDBM = new CDBManager();
                dsServerList = loDBM.GetData(lsSQL);
                liRetVal = 1;
            }
            catch (Exception ex)
            {
                rlError.Add(ex.Message);
                rlError.Add("<STACKTRACE>" + ex.StackTrace.ToString());
            }
            finally
            {
                loDBM = null;
            }

            return liRetVal;
        }

        /// <summary>
        /// Function to get List of Users configured
        /// </summary>
        /// <param name="rdsUserList"> Reference parameter to hold the Users list</param>
        /// <param name="rlError">List of Error/Alert Messages</param>
        /// <returns>int :Returns 1 for success and -1 for failure</returns>
        public int GetListofUsers(ref DataSet rdsUserList, ref List<string> rlError)
        {
            int liRetVal = -1;
            string lsSQLStatement;
            CDBManager loDBM;

            try
            {
                // A NULL VALID_FROM or VALID_TO leaves that side of the window open. GETDATE() is
                // the database server's clock.
                lsSQLStatement = "SELECT USER_NAME,LOGIN_NAME FROM USER_MSTR WHERE (VALID_FROM<= GETDATE() OR VALID_FROM IS NULL)AND (VALID_TO >= GETDATE() OR VALID_TO IS NULL) AND USERDISABLED=0";
                loDBM = new CDBManager();
                rdsUserList = loDBM.GetData(lsSQLStatement);
                liRetVal = 1;
            }
            catch (Exception ex)
            {
                rlError.Add(ex.Message);
                // Unlike most methods in this file, the trace is added without the "<STACKTRACE>"
                // marker.
                rlError.Add(ex.StackTrace.ToString());
            }
            finally
            {
                loDBM = null;
            }
            return liRetVal;
        }

        /// <summary>
        /// Get File Length in Byte for a given File Path
        /// </summary>
        /// <param name="sFilePath">String : File from which Length to be calculated</param>
        /// <param name="iFileLength">Long : Length of the File</param>
        /// <param name="rlError">List of Error/Alert Messages</param>
        /// <returns>int :Returns 1 for success and -1 for failure</returns>
        public int GetFileInfo(string sFilePath, ref long iFileLength, ref List<string> rlError)
        {
            int liRetVal = -1;
            System.IO.FileInfo lfiFile = null;
            // Reset before the try, so the length is 0 on every failure. A missing file returns -1
            // and adds no message.
            iFileLength = 0;

            try
            {
                if (File.Exists(sFilePath))
                {
                    lfiFile = new System.IO.FileInfo(sFilePath);
                    iFileLength = lfiFile.Length;
                    liRetVal = 1;
                }

            }
            catch (Exception ex)
            {
                rlError.Add(ex.Message);
                rlError.Add(ex.StackTrace.ToString());
            }
            finally
            {
                lfiFile = null;
            }
            return liRetVal;
        }

        /// <summary>
        /// Get Signin Details of a User
        /// Name,Password and email-id
        /// </summary>
        /// <param name="rdsUserDetails">DataSet reference to hold the user details</param>
        /// <param name="rlError">List of Error/Alert Messages</param>
        /// <returns>int :Returns 1 for success and -1 for failure</returns>
        public int GetUserInformations(ref System.Data.DataSet rdsUserDetails, ref List<string> rlError)
        {
            int liRetVal = -1;
            StringBuilder sbSql = null;
            CDBManager loDBM;
            string lsFieldList = string.Empty;

            try
            {
                // The login comes from oBaton.msLoginName, not a parameter. PASSWORD is returned
                // in the form it is stored in USER_MSTR.
                lsFieldList = "LOGIN_NAME,PASSWORD,USER_NAME,EXT_MAIL_ID,DEFAULT_CHECK_OUT_PATH";
                sbSql = new StringBuilder("SELECT ");
                sbSql.Append(lsFieldList);
                sbSql.Append(" FROM USER_MSTR WHERE LOGIN_NAME='");
                sbSql.Append((oBaton.msLoginName ?? string.Empty).Replace("'", "''"));
                sbSql.Append("'");
                loDBM = new CDBManager();
                rdsUserDetails = loDBM.GetData(sbSql.ToString());
                liRetVal = 1;
            }
            catch (Exception objException)
            {
                rlError.Add(objException.Message);
                rlError.Add(objException.StackTrace.ToString());
            }
            finally
            {
                loDBM = null;
                lsFieldList = null;
                // Forces a full garbage collection on every call, including failed ones.
                GC.Collect();
            }
            return liRetVal;
        }
    }
}
