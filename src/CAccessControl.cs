/*
 * Manages a fixed pool of concurrent-user licenses held in an in-memory DataTable that the caller
 * owns and passes by reference into each call. CreateLicenseTable reads the encrypted license file
 * to get the license count and builds one row per license. It first gives rows to the enabled
 * servers listed in SERVER_MST and leaves the rest shared under SERVER_ID -1. Login unzips the
 * client's login DataSet (shaped by CreateLoginSchema), checks it and the user record, then books
 * a row and returns an encrypted token. ValidateToken and LogOut decode that token back to a login
 * ID and client ID to find the row, so the table must be built before any login. Login and LogOut
 * report failures through the baton's Alert list instead of throwing.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using WrenchSrvShared;

namespace WrenchBizLogic
{
    public class CAccessControl
    {
        #region private enums and structures
        /// <summary>
        /// Holds the decrypted license file values. GetLicenseData starts from defaults of zero
        /// licenses, Trial mode and the current time, and ReadLicenseFileOnServer then overwrites
        /// every field.
        /// </summary>
        private struct LicenseDataStructure
        {
            public int NumberOfLicenses;
            public int MaxNumberOfSatelliteServers;
            public string ServerMACId;
            public LicenseMode LicenseMode;
            public string SatelliteMACId;
            public ServerType ServerType;
            public DateTime CreatedOn;
            public LicenseDataStructure(int iNumberOfLicenses,
                            int iMaxNumberOfSatelliteServers,
                            string sMACID,
                            LicenseMode enumLicenseMode,
                            string sSatelliteMACID,
                            ServerType enumServerType,
                            DateTime dtCreatedOn)
            {
                NumberOfLicenses = iNumberOfLicenses;
                MaxNumberOfSatelliteServers = iMaxNumberOfSatelliteServers;
                ServerMACId = sMACID;
                LicenseMode = enumLicenseMode;
                SatelliteMACId = sSatelliteMACID;
                ServerType = enumServerType;
                CreatedOn = dtCreatedOn;
            }
        }
        #endregion

        #region Public Enums
        /// <summary>
        /// Starndardizing the License table fields
        /// </summary>
        public enum LicenseFieldIdentifier : int
        {
            /// <summary>
            /// Each number here is the Key_Field value of a row in the license file.
            /// GetDecryptedFieldValue selects on that number, so changing a value breaks reading
            /// existing license files.
            /// </summary>
            NumberOfLicenses = 0,
            MaxNumberOfSatelliteServers = 1,
            ServerMACId = 2,
            LicenseMode = 3,
            SatelliteMACId = 4,
            ServerType = 5,
            CreatedOn = 6
        }
        public enum LicenseMode : int
        {
            Regular = 0,
            Trial = 1
        }
        public enum ServerType : int
        {
            MainServer = 0,
            SatelliteServer = 1,
            Both = 2
        }
        #endregion
        #region private variables
        /// <summary>
        /// Shared context for the session. It receives alert messages, supplies the database
        /// manager used for user lookups, and is given the login name and server ID once
        /// ValidateToken succeeds.
        /// </summary>
        CBaton oBaton = null;    //Baton object creation
        /// <summary>
        /// This pattern yields exactly 14 characters. GenerateToken uses the timestamp both as the
        /// inner encryption password and as a suffix, and GetTokenValues splits the token by this
        /// pattern's length.
        /// </summary>
        const string TOKEN_PASSWORD_FORMAT = "yyyyMMddHHmmss";
        #endregion

        #region Constructor
        /// <summary>
        /// Assigning BTON object
        /// </summary>
        /// <param name="roBaton"></param>
        public CAccessControl(ref CBaton roBaton)
        {
            // The baton is kept for the lifetime of the object, so every call on this instance
            // writes alerts into the same baton.
            oBaton = roBaton;
        }
        #endregion

        #region Public
        /// <summary>
        /// Process the login by taking token and DataTabel as parameters
        /// </summary>
        /// <param name="vbLogin"></param>
        /// <param name="rsToken"></param>
        /// <param name="dtLicenseTable"></param>
        /// <returns></returns>
        public CEnum.ReturnCode Login(byte[] vbLogin, ref string rsToken, ref DataTable dtLicenseTable)
        {
            // Stays FAILED unless a license is booked. Any exception, including those thrown by
            // ValidateLoginDataSet, is caught below and leaves it FAILED.
            CEnum.ReturnCode iRC = CEnum.ReturnCode.FAILED;
            DataSet oLoginDetails = null;
            CTools oTools = new CTools();
            string sErr=string.Empty;
            try
            {
                if (vbLogin != null)
                {
                    // The bytes are expected to come from a DataSet built like the one
                    // CreateLoginSchema produces, with the client having filled in the single row.
                    oTools.UnzipToDataSet(vbLogin, ref oLoginDetails);
                }
                else
                {
                    // This is thrown inside the try, so the caller gets FAILED plus an alert, not
                    // an exception.
                    throw new ArgumentNullException("Invalid login data. Login failed.");
                }
                //Validate login details based on server configuration
                ValidateLoginDataSet(oLoginDetails);
                //Validate login details with the values on UserMaster table
                if (IsUserValid(oLoginDetails, ref sErr))
                {
                    //Assign license id for the user
                    if (BookaLicense(ref dtLicenseTable, oLoginDetails, ref rsToken) == CEnum.ReturnCode.SUCCESS)
                    {
                        iRC = CEnum.ReturnCode.SUCCESS;
                    }
                    else
                    {
                        oBaton.Alert.Add("No Free License Available");
                    }
                }
                else
                {
                    // sErr holds the message from the last failing check in IsUserValid.
                    oBaton.Alert.Add(sErr);
                }
            }
            catch (Exception e)
            {
                oBaton.Alert.Add("Unexpected errors during login. ERROR : " + e.Message);
                // The stack trace is added as a separate alert entry marked with a <STACKTRACE>
                // prefix.
                oBaton.Alert.Add("<STACKTRACE>" + e.StackTrace.ToString());
            }
            finally
            {
                oLoginDetails = null;
                oTools = null;
            }
            return iRC;
        }
        /// <summary>
        /// Process the Logout by taking token and DataTable as paramters
        /// </summary>
        /// <param name="vsToken"></param>
        /// <param name="dtLicenseTable"></param>
        /// <returns></returns>
        public CEnum.ReturnCode LogOut(string vsToken, ref DataTable dtLicenseTable)
        {
            CEnum.ReturnCode iRC = CEnum.ReturnCode.FAILED;
            string sMachineId = string.Empty;
            string sLoginId = string.Empty;
            DataRow[] arrDrRow = null;
            try
            {
                // Decodes the token into the client ID and login ID. Only the login ID is used
                // below, so the client ID stored in the row is not compared here.
                GetTokenValues(ref vsToken, ref sMachineId, ref sLoginId);
                // Single quotes are doubled so a quote inside the login ID cannot end the filter
                // literal early.
                arrDrRow = dtLicenseTable.Select("LOGIN_ID = '" + sLoginId.Replace("'", "''") + "'");
                if (arrDrRow != null && arrDrRow.Length > 0)
                {
                    // Clearing LOGIN_ID to DBNull makes the row match IsFreeLicenseAvailable's
                    // "LOGIN_ID IS NULL" filter again. LICENSE_ID and SERVER_ID are kept, so the
                    // row returns to the same server's pool.
                    arrDrRow[0]["LOGIN_ID"]=DBNull.Value;
                    arrDrRow[0]["LOGIN_NAME"] = DBNull.Value;
                    arrDrRow[0]["IDLE_TIME_OUT"] = DBNull.Value;
                    arrDrRow[0]["CLIENT_ID"] = DBNull.Value;
                    arrDrRow[0]["LAST_ACCESS_TIME"] = DBNull.Value;
                    // AcceptChanges commits the cleared values, so the table keeps no pending
                    // changes between calls.
                    dtLicenseTable.AcceptChanges();
                    iRC = CEnum.ReturnCode.SUCCESS;
                }
                else
                {
                    // Assinging so even not existing user will logout as success
                    iRC = CEnum.ReturnCode.SUCCESS;
                }
            }
            catch (Exception e)
            {
                // A malformed token makes GetTokenValues throw, and that ends up here, so the
                // caller gets FAILED rather than the success given for an unknown login.
                oBaton.Alert.Add("Unexpected errors during logout. ERROR : " + e.Message);
                oBaton.Alert.Add("<STACKTRACE>" + e.StackTrace.ToString());
            }
            return iRC;
        }
        /// <summary>
        /// Create Table for License
        /// </summary>
        /// <param name="dtLicenseTable"></param>
        /// <returns></returns>
        public CEnum.ReturnCode CreateLicenseTable(ref DataTable dtLicenseTable)
        {
            // There is no try block. A missing license file, an expired trial or a database
            // failure is thrown to the caller rather than reported as FAILED.
            CEnum.ReturnCode iRC = CEnum.ReturnCode.FAILED;
            int iTotalNumberofLicenses = 0;
            // This re-reads and re-validates the license file on every call.
            iTotalNumberofLicenses = GetTotalNumberOfLicenses();
            // Replaces whatever table the caller passed with a new empty one, so any logins
            // recorded in the old table are not carried over.
            CreateTableStructure(ref dtLicenseTable);
            InitializeLicenseTable(ref dtLicenseTable, iTotalNumberofLicenses);
            iRC = CEnum.ReturnCode.SUCCESS;
            return iRC;
        }
        /// <summary>
        /// Create Schema for Login
        /// </summary>
        /// <returns></returns>
        public byte[] CreateLoginSchema()
        {
            // Stays null if building or zipping fails; the error is then only in the baton's
            // alerts.
            byte[] vbLogin = null;
            CTools oTools = new CTools();
            DataSet dsLoginDetails = null;
            DataTable dtLoginDetailsTable = null;

            try
            {
                //Create Empty login details dataset
                dsLoginDetails = new DataSet();
                //Create table struture for login details
                dtLoginDetailsTable = new DataTable("LOGIN_TABLE");
                // These four column names must match the ones ValidateLoginDataSet requires.
                dtLoginDetailsTable.Columns.Add("LOGIN_NAME");
                dtLoginDetailsTable.Columns.Add("PASSWORD");
                dtLoginDetailsTable.Columns.Add("CLIENT_ID");
                dtLoginDetailsTable.Columns.Add("SERVER_ID");
                dtLoginDetailsTable.AcceptChanges();
                // A single blank row is added so the client only fills in values. The validation
                // and lookup code reads only Rows[0].
                DataRow drBlankRow = dtLoginDetailsTable.NewRow();
                dtLoginDetailsTable.Rows.Add(drBlankRow);
                dtLoginDetailsTable.AcceptChanges();
                dsLoginDetails.Tables.Add(dtLoginDetailsTable);
                //Data Compression
                vbLogin = oTools.ZipDataSet(dsLoginDetails);
            }
            catch (Exception e)
            {
                oBaton.Alert.Add(e.Message);
                oBaton.Alert.Add("<STACKTRACE>" + e.StackTrace.ToString());
            }
            finally
            {
                dsLoginDetails = null;
                dtLoginDetailsTable = null;
                oTools = null;
            }
            return vbLogin;
        }
        /// <summary>
        /// Creating structure for login table
        /// </summary>
        /// <param name="dtLicenseTable"></param>
        private void CreateTableStructure(ref DataTable dtLicenseTable)
        {
            // LICENSE_ID is the primary key (set below), which lets AcquireLicense find a row with
            // Rows.Find.
            dtLicenseTable = new DataTable();
            dtLicenseTable.Columns.Add("LICENSE_ID", typeof(Int32));
            dtLicenseTable.Columns.Add("LOGIN_NAME", typeof(string));
            dtLicenseTable.Columns.Add("LOGIN_ID", typeof(string));
            dtLicenseTable.Columns.Add("IDLE_TIME_OUT", typeof(Int32));
            dtLicenseTable.Columns.Add("CLIENT_ID", typeof(string));
            // Updated on login and on every ValidateToken call. IsIdleUserAvailable compares it
            // with IDLE_TIME_OUT to decide whether a row can be reclaimed.
            dtLicenseTable.Columns.Add("LAST_ACCESS_TIME", typeof(DateTime));
            //ADD FOR SERVER CONFIG
            dtLicenseTable.Columns.Add("SERVER_ID", typeof(int));

            dtLicenseTable.AcceptChanges();
            // Setting the key on the LICENSE_ID column means duplicate IDs would be rejected when
            // rows are added.
            dtLicenseTable.PrimaryKey = new DataColumn[] { dtLicenseTable.Columns["LICENSE_ID"] };
            dtLicenseTable.AcceptChanges();
        }
        /// <summary>
        /// GetServerList -- DataSet
        /// </summary>
        /// <returns></returns>
        private DataSet GetServerList()
        {
            StringBuilder sbSqlStatement = new StringBuilder();
            DataSet dsServerList;
            // Uses a new CDBManager, not the baton's oDBM that GetUserDetails uses.
            CDBManager oDB = new CDBManager();

            try
            {
                // Only servers with DISABLED=0 receive dedicated licenses. Disabled servers get
                // none and their users fall back to shared rows.
                sbSqlStatement.Append("SELECT SERVER_ID ,CLIENT_LIC_NO FROM SERVER_MST WHERE DISABLED=0");
                dsServerList = oDB.GetData(sbSqlStatement.ToString());
            }
            finally
            {
                oDB = null;
            }
            return dsServerList;
        }
        /// <summary>
        /// Creating LicenseTable
        /// </summary>
        /// <param name="dtLicenseTable"></param>
        /// <param name="iTotalNumberofLicenses"></param>
        private void InitializeLicenseTable(ref DataTable dtLicenseTable, int iTotalNumberofLicenses)
        {
            DataSet dsServerList = null;
            DataTable dtServerList = null;
            int iLicenseNoLeft = 0;

            try
            {
                dsServerList = GetServerList();
                // Assumes the query returned at least one table. With zero enabled servers the
                // loop below does nothing and every license becomes shared.
                dtServerList = dsServerList.Tables[0];
                // Counts down as rows are created, so the file's total is a hard cap however many
                // licenses the servers ask for.
                iLicenseNoLeft = iTotalNumberofLicenses;
                DataRow drNewRow;
                //Add License for Specific Servers
                int iServerId =-1;
                int iNoOfLic = 0;
                foreach (DataRow drDataRow in dtServerList.Rows)
                {
                    iServerId = (int)(drDataRow["SERVER_ID"]);
                    // A direct (int) cast, so SERVER_ID and CLIENT_LIC_NO must come back from the
                    // database as 32-bit integers.
                    iNoOfLic = (int)(drDataRow["CLIENT_LIC_NO"]);
                    for (int iRow = 0; iRow < iNoOfLic; iRow++)
                    {
                        // When the servers' requests exceed the total, later servers get fewer
                        // rows or none. For example, with a total of 5 and servers asking for 3
                        // and then 4, the first gets 3 and the second gets 2.
                        if (iLicenseNoLeft > 0)
                        {
                            drNewRow = dtLicenseTable.NewRow();
                            // IDs run from 0 upwards with no gaps. With a total of 10 and servers
                            // 5 (3 licenses) and 7 (4 licenses), IDs 0–2 go to server 5, IDs 3–6
                            // to server 7, and 7–9 stay shared.
                            drNewRow["LICENSE_ID"] = iTotalNumberofLicenses - iLicenseNoLeft;
                            drNewRow["SERVER_ID"] = iServerId;
                            dtLicenseTable.Rows.Add(drNewRow);
                            iLicenseNoLeft--;
                        }
                    }
                }
                //Add rest of the licenses common to all
                if (iLicenseNoLeft != 0)
                {
                    // The same ID formula continues where the server loop stopped, so the shared
                    // rows take the highest IDs.
                    for (; iLicenseNoLeft > 0; iLicenseNoLeft--)
                    {
                        drNewRow = dtLicenseTable.NewRow();
                        drNewRow["LICENSE_ID"] = iTotalNumberofLicenses - iLicenseNoLeft;
                        // -1 marks a shared license. BookaLicense falls back to these when a
                        // server has no free dedicated row.
                        drNewRow["SERVER_ID"] = -1;
                        dtLicenseTable.Rows.Add(drNewRow);
                    }
                }

            }
            finally
            {
                dsServerList = null;
                dtServerList = null;
            }

        }
        /// <summary>
        /// Validate the login dataset before proceeding
        /// </summary>
        /// <param name="dsLoginDetails"></param>
        public void ValidateLoginDataSet(DataSet dsLoginDetails)
        {
            // Every failure here is thrown as an ArgumentException. Login catches it and turns the
            // message into an alert.
            if (dsLoginDetails != null)
            {
                if (dsLoginDetails.Tables.Contains("LOGIN_TABLE"))
                {
                    if (dsLoginDetails.Tables["LOGIN_TABLE"].Rows.Count > 0)
                    {
                        // Checks column presence separately from values, so a table missing a
                        // column is reported before any value is read.
                        if (!dsLoginDetails.Tables["LOGIN_TABLE"].Columns.Contains("LOGIN_NAME") ||
                             !dsLoginDetails.Tables["LOGIN_TABLE"].Columns.Contains("PASSWORD") ||
                             !dsLoginDetails.Tables["LOGIN_TABLE"].Columns.Contains("CLIENT_ID") ||
                             !dsLoginDetails.Tables["LOGIN_TABLE"].Columns.Contains("SERVER_ID"))
                        {
                            throw new ArgumentException("LoginTable does not contain Neccessary Fields (LOGIN_NAME,PASSWORD,SERVER_ID,CLIENT_ID");
                        }

                        // The password value is not checked here; only the login name, client ID
                        // and server ID must be non-null and non-empty. An empty password is
                        // compared later in IsUserValid.
                        if ((dsLoginDetails.Tables["LOGIN_TABLE"].Rows[0]["LOGIN_NAME"] == System.DBNull.Value || dsLoginDetails.Tables["LOGIN_TABLE"].Rows[0]["LOGIN_NAME"].ToString() == "") ||
                            (dsLoginDetails.Tables["LOGIN_TABLE"].Rows[0]["CLIENT_ID"] == System.DBNull.Value || dsLoginDetails.Tables["LOGIN_TABLE"].Rows[0]["CLIENT_ID"].ToString() == "" ||
                            (dsLoginDetails.Tables["LOGIN_TABLE"].Rows[0]["SERVER_ID"] == System.DBNull.Value || dsLoginDetails.Tables["LOGIN_TABLE"].Rows[0]["SERVER_ID"].ToString() == "")
                            ))
                        {
                            throw new ArgumentException("Login name, Client computer ID and Server ID should be specified for login.");
                        }
                    }
                    else
                    {
                        // LOGIN_TABLE exists but has no rows, so there is nothing to read at
                        // Rows[0].
                        throw new ArgumentException("No login details received. Login aborted.");
                    }
                }
                else
                {
                    throw new ArgumentException("Login details are submitted in unacceptable format.");
                }
            }
            else
            {
                throw new ArgumentException("No login details received. Can't proceed.");
            }
        }
        /// <summary>
        /// Using to get the total number of Licenses
        /// </summary>
        /// <returns></returns>
        public int GetTotalNumberOfLicenses()
        {
            int iTotalNumberofLicenses = 0;
            // Goes through GetLicenseData, so this throws if the license file is missing or the
            // trial has expired.
            iTotalNumberofLicenses = GetLicenseData().NumberOfLicenses;
            return iTotalNumberofLicenses;
        }
        /// <summary>
        /// Reading Licence data
        /// </summary>
        /// <param name="sPath"></param>
        /// <param name="ldsLicenseData"></param>
        private void ReadLicenseFileOnServer(string sPath, ref LicenseDataStructure ldsLicenseData)
        {
            DataSet dsOrgLicenseData;
            DataTable dtTempLicenseData;

            try
            {
                CTools oTools = new CTools();
                dsOrgLicenseData = new DataSet();
                // The file is read as XML into a DataSet. Only its first table is used, with one
                // row per LicenseFieldIdentifier value.
                dsOrgLicenseData.ReadXml(sPath);
                dtTempLicenseData = dsOrgLicenseData.Tables[0];
                // Each field is decrypted separately. A missing key row or a value that does not
                // convert throws, and the exception reaches the caller of GetLicenseData.
                ldsLicenseData.LicenseMode = (LicenseMode)Convert.ToInt32(GetDecryptedFieldValue(dtTempLicenseData, LicenseFieldIdentifier.LicenseMode));
                ldsLicenseData.ServerMACId = GetDecryptedFieldValue(dtTempLicenseData, LicenseFieldIdentifier.ServerMACId);
                ldsLicenseData.MaxNumberOfSatelliteServers = Convert.ToInt32(GetDecryptedFieldValue(dtTempLicenseData, LicenseFieldIdentifier.MaxNumberOfSatelliteServers));
                ldsLicenseData.NumberOfLicenses = Convert.ToInt32(GetDecryptedFieldValue(dtTempLicenseData, LicenseFieldIdentifier.NumberOfLicenses));
                ldsLicenseData.SatelliteMACId = GetDecryptedFieldValue(dtTempLicenseData, LicenseFieldIdentifier.SatelliteMACId);
                ldsLicenseData.ServerType = (ServerType)Convert.ToInt32(GetDecryptedFieldValue(dtTempLicenseData, LicenseFieldIdentifier.ServerType));
                ldsLicenseData.CreatedOn = Convert.ToDateTime(GetDecryptedFieldValue(dtTempLicenseData, LicenseFieldIdentifier.CreatedOn));

            }
            finally
            {
                dtTempLicenseData = null;
                dsOrgLicenseData = null;
            }
        }
        /// <summary>
        /// Decrypting the value from license
        /// </summary>
        /// <param name="dtTempLicenseData"></param>
        /// <param name="KeyFieldValue"></param>
        /// <returns></returns>
        private string GetDecryptedFieldValue(DataTable dtTempLicenseData, LicenseFieldIdentifier KeyFieldValue)
        {
            string sOrgValue;
            string sDecryptedValue = string.Empty;
            string sPassword = "LICENSE_KEY_PLACEHOLDER";
            Cryptography oCrypto;

            try
            {
                // Takes the first row whose Key_Field equals the enum's number. If no row matches,
                // [0] throws IndexOutOfRangeException.
                sOrgValue = dtTempLicenseData.Select("Key_Field=" + ((int)KeyFieldValue))[0]["Value_Field"].ToString();
                oCrypto = new Cryptography();
                // Trimming and removing '\0' characters strip padding left by decryption before
                // the value is converted.
                sDecryptedValue = oCrypto.DecryptString(sOrgValue, sPassword).Trim().Replace("\0","");
            }
            finally
            {
                oCrypto = null;
            }
            return sDecryptedValue;
        }
        /// <summary>
        /// Reading Licence file
        /// </summary>
        /// <returns></returns>
        private LicenseDataStructure GetLicenseData()
        {
            CTools oTools = new CTools();
            // These defaults are replaced by the values read from the file before anything else
            // can use them.
            LicenseDataStructure ldsLicenseData = new LicenseDataStructure(0, 0, "", LicenseMode.Trial, "", ServerType.MainServer, DateTime.Now);
            // The license file is looked for only in the application folder returned by
            // GetAppPath.
            string sPath = Path.Combine(oTools.GetAppPath(), "WrenchLicense.LIC");
            try
            {
                //Get encrypted data from license file
                if (File.Exists(sPath))
                {
                    ReadLicenseFileOnServer(sPath, ref ldsLicenseData);
                }
                else
                {
                    throw (new FileNotFoundException("License File Not Found.", sPath));
                }

                //Validate Server Mode for licesne validity
                ValidateLicenseData(ldsLicenseData);

            }
            finally
            {
                oTools = null;
            }
            return ldsLicenseData;
        }
        /// <summary>
        /// Validating licence data with current operation
        /// </summary>
        /// <param name="ldsLicenseData"></param>
        private void ValidateLicenseData(LicenseDataStructure ldsLicenseData)
        {
            // Regular licenses never expire here; only the Trial mode is checked against its date.
            if ((ldsLicenseData.LicenseMode == LicenseMode.Trial) && IsTrialExpired(ldsLicenseData.CreatedOn))
            {
                throw new ApplicationException("Trial Period Expired. Please purchase licenses.");
            }
        }
        /// <summary>
        /// Validating the expiry of created date with current date
        /// </summary>
        /// <param name="LicenceCreatedOn"></param>
        /// <returns></returns>
        private bool IsTrialExpired(DateTime LicenceCreatedOn)
        {
            bool bTrialExpired = false;
            //Upto 1 month
            if (!((LicenceCreatedOn <= DateTime.Now) && DateTime.Now <= LicenceCreatedOn.AddMonths(1)))
            {
                bTrialExpired = true;
            }
            return bTrialExpired;
        }
        /// <summary>
        /// Validate Machine ID
        /// </summary>
        /// <param name="sServerMACIdOnLicense"></param>
        /// <returns></returns>
        private bool IsMachineIdValid(string sServerMACIdOnLicense)
        {
            string sMachineId;
            bool bRetVal = false;
            CTools oTools;
            try
            {
                oTools = new CTools();
                sMachineId = oTools.GetMachineIDs();
                // Passes when the license's MAC ID, trimmed, occurs anywhere inside the string
                // GetMachineIDs returns. This is a substring match, not an exact comparison.
                if (sMachineId.Contains(sServerMACIdOnLicense.Trim()))
                {
                    bRetVal = true;
                }
            }
            finally
            {
                oTools = null;
            }
            return bRetVal;
        }
        /// <summary>
        /// Check Authentication
        /// </summary>
        /// <param name="dsLoginDetails"></param>
        /// <returns></returns>
        private DataSet GetUserDetails(DataSet dsLoginDetails)
        {
            StringBuilder sbSql;
            DataSet dsUserMaster = null;
            try
            {
                sbSql = new StringBuilder();
                // The lookup is by login name only. The password is fetched so IsUserValid can
                // compare it after decryption.
                sbSql.Append("SELECT VALID_FROM, VALID_TO, USERDISABLED, IS_VIP_USER, PASSWORD FROM USER_MSTR WHERE LOGIN_NAME='");
                // Single quotes in the submitted name are doubled, so a name like O'Neil becomes
                // O''Neil inside the SQL literal.
                sbSql.Append(dsLoginDetails.Tables["LOGIN_TABLE"].Rows[0]["LOGIN_NAME"].ToString().Replace("'", "''") + "'");

                // USER MASTER DATASET
                dsUserMaster = oBaton.oDBM.GetData(sbSql.ToString());
            }
            finally
            {
                sbSql = null;
            }
            return dsUserMaster;
        }
        /// <summary>
        /// method returning the value of time out for VIP and normal users
        /// </summary>
        /// <param name="dsLoginDetails"></param>
        /// <returns></returns>
        private int getUserTimeOut(DataSet dsLoginDetails)
        {
            bool bIsVIP = false;
            int iTimeOut;
            CConfig oConfig= new CConfig();
            DataSet dsUserMaster = null;
            try
            {
                dsUserMaster = GetUserDetails(dsLoginDetails);
                // Reads Rows[0], so it assumes the user exists. BookaLicense is only reached after
                // IsUserValid has found exactly one row.
                if (dsUserMaster.Tables[0].Rows[0]["IS_VIP_USER"] != System.DBNull.Value)
                {
                   // Only a value of exactly 1 marks a VIP user. A non-numeric value makes
                   // int.Parse throw.
                   if (int.Parse(dsUserMaster.Tables[0].Rows[0]["IS_VIP_USER"].ToString()) == 1)
                    {
                        bIsVIP = true;
                    }
                }

                if (bIsVIP)
                {
                    // If the config entry is missing or not a number, TryParse leaves iTimeOut at
                    // 0. That timeout is then stored in the license row.
                    int.TryParse(oConfig .ReadData("OPTIONS", "Time out VIP User"),out iTimeOut);                    
                }
                else
                {
                    int.TryParse(oConfig.ReadData("OPTIONS", "Time out Normal User"),out iTimeOut);
                }
            }
            finally
            {
                dsUserMaster = null;
                oConfig = null;
            }
            return iTimeOut;
        }

        /// <summary>
        /// Check user is valied are not
        /// </summary>
        /// <param name="dsLoginDetails"></param>
        /// <param name="rsErr"></param>
        /// <returns></returns>
        public bool IsUserValid(DataSet dsLoginDetails, ref string rsErr)
        {
            bool bRetVal = true;
            DataSet dsUserMaster;
            string sDecryptedPassword = string.Empty;
            Cryptography oCrypto = new Cryptography();
            // Cleared at the start, so a true result always comes with an empty message.
            rsErr = string.Empty;
            try
            {
                dsUserMaster = GetUserDetails(dsLoginDetails);

                // Exactly one matching user is required. Zero rows, or duplicate rows for the same
                // name, both give the wrong-login-name message.
                if (dsUserMaster.Tables[0].Rows.Count == 1)
                {
                    // An empty or null stored password leaves sDecryptedPassword empty, so only an
                    // empty submitted password matches it.
                    if (dsUserMaster.Tables[0].Rows[0]["PASSWORD"] != System.DBNull.Value && dsUserMaster.Tables[0].Rows[0]["PASSWORD"].ToString() != string.Empty)
                    {
                        sDecryptedPassword = oCrypto.DecryptString(dsUserMaster.Tables[0].Rows[0]["PASSWORD"].ToString());
                        // Decryption can leave '\0' padding, which is removed so the comparison
                        // below is character for character.
                        sDecryptedPassword = sDecryptedPassword.Replace("\0", "");
                    }

                    //Validate password mismatch
                    if (sDecryptedPassword != dsLoginDetails.Tables[0].Rows[0]["PASSWORD"].ToString())
                    {
                        rsErr = ("Wrong password. Please try again with the correct password.");
                        bRetVal = false;
                    }

                    //Validate user's access time
                    if (bRetVal && dsUserMaster.Tables[0].Rows[0]["VALID_FROM"] != System.DBNull.Value &&
                        Convert.ToDateTime(dsUserMaster.Tables[0].Rows[0]["VALID_FROM"].ToString()) > DateTime.Now)
                    {
                        rsErr = ("You are not allowed to login before " + dsUserMaster.Tables[0].Rows[0]["VALID_FROM"].ToString() + ".");
                        bRetVal = false;
                    }

                    //Validate user's valid time up
                    if (bRetVal && dsUserMaster.Tables[0].Rows[0]["VALID_TO"] != System.DBNull.Value &&
                        Convert.ToDateTime(dsUserMaster.Tables[0].Rows[0]["VALID_TO"].ToString()) < DateTime.Now)
                    {
                        rsErr = ("You are not allowed to login after " + dsUserMaster.Tables[0].Rows[0]["VALID_TO"].ToString() + ".");
                        bRetVal = false;
                    }

                    //Validate user disabled status    
                    if (dsUserMaster.Tables[0].Rows[0]["USERDISABLED"] != System.DBNull.Value && int.Parse(dsUserMaster.Tables[0].Rows[0]["USERDISABLED"].ToString()) != 0)
                    {
                        rsErr = ("Your account is disabled by administrator. You are not allowed to login.");
                        bRetVal = false;
                    }
                }
                else
                {
                    rsErr = ("Wrong login name. Please try again with a valid login name.");
                    bRetVal = false;
                }
            }
            finally
            {
                dsUserMaster = null;
            }

            return bRetVal;
        }
        /// <summary>
        /// Using booking LincenceId
        /// </summary>
        /// <param name="dtLicenseTable"></param>
        /// <param name="dsLoginDataSet"></param>
        /// <param name="rsToken"></param>
        /// <returns></returns>
        public CEnum.ReturnCode BookaLicense(ref DataTable dtLicenseTable, DataSet dsLoginDataSet, ref string rsToken)
        {
            int iFreeLicenseId = -1;
            int iServerId = -1;
            CEnum.ReturnCode iRC = CEnum.ReturnCode.FAILED;
            // A SERVER_ID that does not parse as an integer gives FAILED without searching the
            // table.
            if (int.TryParse(dsLoginDataSet.Tables["LOGIN_TABLE"].Rows[0]["SERVER_ID"].ToString(), out iServerId))
            {
                // First choice is a free row dedicated to the requesting server.
                if (IsFreeLicenseAvailable(iServerId, ref iFreeLicenseId, dtLicenseTable))
                {
                    AcquireLicense(iFreeLicenseId, iServerId, dsLoginDataSet, ref rsToken, ref dtLicenseTable);
                    iRC = CEnum.ReturnCode.SUCCESS;
                }
                else if (IsFreeLicenseAvailable(-1, ref iFreeLicenseId, dtLicenseTable))
                {
                    AcquireLicense(iFreeLicenseId, -1, dsLoginDataSet, ref rsToken, ref dtLicenseTable);
                    iRC = CEnum.ReturnCode.SUCCESS;
                }
                else if (IsIdleUserAvailable(iServerId, ref iFreeLicenseId, dtLicenseTable))
                {
                    AcquireLicense(iFreeLicenseId, iServerId, dsLoginDataSet, ref rsToken, ref dtLicenseTable);
                    iRC = CEnum.ReturnCode.SUCCESS;
                }
            }
            return iRC;
        }
        #endregion

        #region Private
        /// <summary>
        /// Updates the values related to user login on identififed line in Login Table
        /// </summary>
        /// <param name="riFreeLicenseId">License ID Reference</param>
        /// <param name="iServerIdToLogin">Server ID Reference</param>
        /// <param name="dsLoginDataSet">Login Data Set</param>
        /// <param name="rsToken"></param>
        /// <param name="dtLicenseTable"></param>
        private void AcquireLicense(int riFreeLicenseId, int iServerIdToLogin, DataSet dsLoginDataSet, ref string rsToken, ref DataTable dtLicenseTable)
        {
            DataRow drLicenseRow = null;
            try
            {
                // Rows.Find relies on LICENSE_ID being the primary key set in
                // CreateTableStructure.
                drLicenseRow = dtLicenseTable.Rows.Find(riFreeLicenseId);

                if (drLicenseRow != null)
                {
                    // A fresh login ID is generated for every booking. This is what makes an older
                    // token for the same row stop matching.
                    drLicenseRow["LOGIN_ID"] = GenerateLoginId(riFreeLicenseId);
                    drLicenseRow["LOGIN_NAME"] = dsLoginDataSet.Tables["LOGIN_TABLE"].Rows[0]["LOGIN_NAME"];
                    // Runs another USER_MSTR query to pick the VIP or normal timeout for this
                    // user.
                    drLicenseRow["IDLE_TIME_OUT"] = getUserTimeOut(dsLoginDataSet);
                    drLicenseRow["CLIENT_ID"] = dsLoginDataSet.Tables["LOGIN_TABLE"].Rows[0]["CLIENT_ID"];
                    drLicenseRow["LAST_ACCESS_TIME"] = DateTime.Now;
                    // AcceptChanges on the row commits the booking, so the table keeps no pending
                    // changes.
                    drLicenseRow.AcceptChanges();
                    // The token is built from the row's LOGIN_ID and CLIENT_ID just written above,
                    // so it must come after those assignments.
                    rsToken = GenerateToken(drLicenseRow);
                }
                else
                {
                    // Should not happen when the ID came from IsFreeLicenseAvailable or
                    // IsIdleUserAvailable on the same table. The exception reaches Login's catch.
                    throw new Exception("Internal error. Failed to locate free license ID on license table");
                }
            }
            finally
            {
                drLicenseRow = null;
            }
        }

        /// <summary>
        /// Assigns license id as idle id with supplied server id reference
        /// </summary>
        /// <param name="iServerIdToLogin">Server ID Reference</param>
        /// <param name="riIdleLicenseId">License Id to be alloted</param>
        /// <returns>Does license exists for the supplied server id reference</returns>
        private bool IsIdleUserAvailable(int iServerIdToLogin, ref int riIdleLicenseId, DataTable dtLicenseTable)
        {
            bool bRetVal = false;
            DataRow[] arrDrRow = null;
            try
            {
                // Intended to select rows for this server together with shared rows. The filter is
                // built by plain string concatenation of the two conditions.
                arrDrRow = dtLicenseTable.Select("SERVER_ID =" + iServerIdToLogin + "OR SERVER_ID =" + -1);
                if (arrDrRow.Length > 0)
                {
                    foreach (DataRow drRow in arrDrRow)
                    {
                        // Free rows have DBNull in both columns and are skipped. Only rows with a
                        // signed-in user can be reclaimed.
                        if (drRow["LAST_ACCESS_TIME"] != System.DBNull.Value && drRow["IDLE_TIME_OUT"] != System.DBNull.Value)
                        {
                            // The current time is formatted and parsed back, which drops
                            // milliseconds, then moved back by the timeout. For example, with
                            // IDLE_TIME_OUT 30 a row last used 45 minutes ago qualifies, but one
                            // used 20 minutes ago does not. With a timeout of 0, any row last used
                            // before the current second qualifies.
                            if (Convert.ToDateTime(drRow["LAST_ACCESS_TIME"]) < Convert.ToDateTime(DateTime.Now.ToString("yyyy/MMM/dd HH:mm:ss")).AddMinutes(-int.Parse(drRow["IDLE_TIME_OUT"].ToString())))
                            {                                
                                if (!(int.TryParse(drRow["LICENSE_ID"].ToString(), out riIdleLicenseId)))
                                {
                                    // A LICENSE_ID that does not parse stops the search and
                                    // returns false rather than checking later rows.
                                    break;
                                }
                                bRetVal = true;
                                // The first idle row found is taken, in the order Select returns
                                // them.
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                arrDrRow = null;
            }
            return bRetVal;
        }
        /// <summary>
        /// Assigns license id as free id with supplied server id reference
        /// </summary>
        /// <param name="iServerIdToLogin">Server ID Reference</param>
        /// <param name="riLicenseId">License Id to be alloted</param>
        /// <returns>Does license exists for the supplied server id reference</returns>
        private bool IsFreeLicenseAvailable(int iServerIdToLogin, ref int riLicenseId, DataTable dtLicenseTable)
        {
            bool bRetVal = false;
            DataRow[] arrDrRow = null;
            try
            {
                // A row counts as free when LOGIN_ID is null or empty, which is the state after
                // InitializeLicenseTable or LogOut. The first matching row is used.
                arrDrRow = dtLicenseTable.Select("(LOGIN_ID IS NULL OR LOGIN_ID='') AND SERVER_ID=" + iServerIdToLogin);
                if (arrDrRow.Length > 0)
                {
                    if (int.TryParse(arrDrRow[0]["LICENSE_ID"].ToString(), out riLicenseId))
                    {
                        bRetVal = true;
                    }
                    else
                    {
                        // The row exists but its ID is unusable. This is thrown rather than
                        // returning false, so BookaLicense does not go on to the shared or idle
                        // fallbacks.
                        throw new Exception("Internal error. Invalid LICENSE_ID on login table.");
                    }
                }
            }
            finally
            {
                arrDrRow = null;
            }

            return bRetVal;
        }
        /// <summary>
        /// Generate login id reference using license id + sysdate 
        /// </summary>
        /// <param name="iLicenseId">License id</param>
        /// <returns>Login id with reference license id and generated value</returns>
        private string GenerateLoginId(int iLicenseId)
        {
            string sSessionKeyId = string.Empty;
            byte[] abRandom = new byte[4];
            using (System.Security.Cryptography.RandomNumberGenerator oRng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                // Uses a cryptographic random source for the prefix, so login IDs are hard to
                // guess from the time alone.
                oRng.GetBytes(abRandom);
            }
            // The random value is reduced to 0–99999 and is not zero-padded, so the prefix is 1 to
            // 5 digits long.
            int iRandom = (int)(BitConverter.ToUInt32(abRandom, 0) % 100000);
            // Random prefix, then 15 timestamp digits down to milliseconds, then the license ID.
            // For example, random 42 with license 3 gives "42", the 15 digits, then "3".
            sSessionKeyId = iRandom.ToString() + DateTime.Now.ToString("yyMMddHHmmssfff") + iLicenseId.ToString().Trim();
            return sSessionKeyId;
        }
        /// <summary>
        /// Generate token reference using 
        /// <param name="drLicenseTable">active row on login table</param>
        /// </summary>
        /// <param name="drLicenseTable">Login Table Row</param>
        /// <returns>Token viz string</returns>
        private string GenerateToken(DataRow drLicenseTable)
        {
            string sToken = string.Empty;
            string sTokenPart = string.Empty;
            Cryptography oCrypto =new Cryptography();
            DateTime dtTokenTime=DateTime.Now;

            // The inner layer encrypts "LOGIN_ID,CLIENT_ID" using the 14-character timestamp as
            // the password. GetTokenValues splits at the first comma, so the login ID itself must
            // not contain a comma.
            sTokenPart = oCrypto.EncryptString(drLicenseTable["LOGIN_ID"].ToString()+","+drLicenseTable["CLIENT_ID"].ToString(),dtTokenTime.ToString(TOKEN_PASSWORD_FORMAT));
            // The password is appended in plain text after the inner ciphertext, so the reader can
            // recover it from the fixed-length tail.
            sTokenPart = sTokenPart + dtTokenTime.ToString(TOKEN_PASSWORD_FORMAT);
            // The outer layer uses Cryptography's single-argument EncryptString, which
            // GetTokenValues reverses with the single-argument DecryptString.
            sToken = oCrypto.EncryptString(sTokenPart);
                
            return sToken;
        }
        /// <summary>
        /// Get Token values
        /// </summary>
        /// <param name="sToken">Token to be validated</param>
        /// <param name="sMachineId">Retrieves back the clientid from the token</param>
        /// <param name="sLoginId">Retrieves back the loginid from the token</param>
        private void GetTokenValues(ref string sToken,ref string sMachineId, ref string sLoginId)
        {
            Cryptography oCrypto = new Cryptography();
            char[] charsToTrim = { '\0' };
            string sTokenDecrypted = oCrypto.DecryptString(sToken);
            // Trailing '\0' padding from decryption is removed before the fixed-length split,
            // since padding would shift the 14-character tail.
            sTokenDecrypted = sTokenDecrypted.TrimEnd(charsToTrim);

            // Everything except the last 14 characters is the inner ciphertext. A decrypted token
            // shorter than 14 characters makes Substring throw.
            string sEncryptedLogin = sTokenDecrypted.Substring(0, sTokenDecrypted.Length - TOKEN_PASSWORD_FORMAT.Length);
            string sTokenPassword = sTokenDecrypted.Substring(sTokenDecrypted.Length - TOKEN_PASSWORD_FORMAT.Length);
            string sLoginMachineDecrypted = oCrypto.DecryptString(sEncryptedLogin,sTokenPassword).TrimEnd(charsToTrim);
            // Text after the first comma is the client ID and text before it is the login ID. If
            // there is no comma, IndexOf returns -1 and the login ID Substring throws.
            sMachineId = sLoginMachineDecrypted.Substring(sLoginMachineDecrypted.IndexOf(",") + 1);
            sLoginId = sLoginMachineDecrypted.Substring(0,sLoginMachineDecrypted.IndexOf(","));
        }
        /// <summary>
        /// Validates token basd on token and dtable
        /// </summary>
        /// <param name="sToken">Token for the current session validated on login</param>
        /// <param name="dtLicenseTable">Validated Token</param>
        public void ValidateToken(string sToken,ref DataTable dtLicenseTable)
        {
            string sMachineId = string.Empty;
            string sLoginId = string.Empty;

            DataRow[] drLicenseRow = null;
            try
            {
                GetTokenValues(ref sToken,ref sMachineId,ref sLoginId);
                // The row must match both the client ID and the login ID, so a token only works
                // for the client it was issued to. Quotes are doubled for the filter.
                drLicenseRow = dtLicenseTable.Select("CLIENT_ID='" + sMachineId.Replace("'", "''") + "' AND LOGIN_ID='" + sLoginId.Replace("'", "''") + "'");
                // Zero matches means the session was logged out or reclaimed. More than one match
                // is also rejected.
                if (drLicenseRow.Length != 1)
                {
                    throw new ArgumentException("Token is Invalid");
                }
                else if (drLicenseRow.Length == 1)
                {
                    // Refreshing the access time resets the idle clock that IsIdleUserAvailable
                    // checks. An active user's row is not reclaimed while they keep calling.
                    drLicenseRow[0]["LAST_ACCESS_TIME"] = DateTime.Now;
                    drLicenseRow[0].AcceptChanges();
                    oBaton.msLoginName = drLicenseRow[0]["LOGIN_NAME"].ToString();
                    // SERVER_ID is always set when rows are created, so the parse sees an integer,
                    // with -1 for shared rows.
                    oBaton.iServerId = int.Parse(drLicenseRow[0]["SERVER_ID"].ToString());
                }
            }
            finally
            {
                drLicenseRow = null;
            }
        }

        public byte[] getLicenseTable(DataTable dtLicenseTable)
        {
            byte[] ovByte;
            CTools oTools;
            DataSet dsLicense = null;
            DataTable dtLicense = null;
            try
            {
                DataView dataview = new DataView(dtLicenseTable);
                // Copies only these columns, so LOGIN_ID and CLIENT_ID, which make up the token,
                // are left out of the zipped table.
                dtLicense = dataview.ToTable(false, "LICENSE_ID", "LOGIN_NAME", "IDLE_TIME_OUT", "LAST_ACCESS_TIME", "SERVER_ID");
                dsLicense = new DataSet();
                dsLicense.Tables.Add(dtLicense);
                oTools = new CTools();
                ovByte = oTools.ZipDataSet(dsLicense);
            }
            finally
            {
                oTools = null;
                // Only the local parameter is set to null. The caller's table is not affected.
                dtLicenseTable = null;
            }
            return ovByte;
        }
        #endregion


    }
}
