/*
 * Checks whether a user may reach one or more linked objects under the workflow stage rule, and
 * turns security settings held in DataSets into SQL statements that are saved in one batch. The
 * two SM_CheckLinkedObjectWF overloads work together: the single-object form builds a one-row
 * table and hands it to the table form, which fills in missing columns and resets row defaults
 * before calling SM_CheckSecurity. GenerateSecDataSet returns a template whose SEC_RES_PROPERTY
 * and SEC_RIGHTS_DEF_PROP names match what GetGroupBasedSecurity reads. SaveSecurity gathers
 * statements from the group, user and default-property helpers into one list, runs them through
 * one shared CDBManager, and can log snapshots of the genealogy properties from before and after
 * the save. GetGroupBasedSecurity and CreateQueryForUserGroup produce the group statements.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;
using WrenchSrvShared;

namespace WrenchBizLogic
{
    public partial class CSecurity
    {
        #region SM_CheckLinkedObjectWF
        /// <summary>
        /// Works on the caller's dataset in place. It returns false without changing anything when
        /// the first table is missing, empty or lacks OBJECT_ID. Otherwise it adds any missing
        /// result columns, resets every row and runs the Stage check. It returns false when at
        /// least one row ends without permission 1. The single-object overload reads the outcome
        /// from OBJECT_PERMISSION and SEC_MESSAGE.
        /// </summary>
        public bool SM_CheckLinkedObjectWF(CSecurity.SecurityObjectType iObjectType, ref DataSet rdsObjectAccess, string sLoginName, SecurityAccess iObjectAccess)
        {
            // ............. check the validation of the parameters
            if (rdsObjectAccess == null || rdsObjectAccess.Tables.Count < 1 || rdsObjectAccess.Tables[0].Rows.Count < 1)
            {
                // Null input, a dataset with no tables or a table with no rows is reported as no
                // access, not as an error.
                return false;
            }
            // OBJECT_ID is the one column that must already exist, because it becomes the primary
            // key below.
            if (!rdsObjectAccess.Tables[0].Columns.Contains("OBJECT_ID"))
            {
                return false;
            }
                      
            // Result columns are added only when absent, so a dataset that already carries them,
            // such as the one built by the single-object overload, keeps its own column types.
            if (!rdsObjectAccess.Tables[0].Columns.Contains("OBJECT_PERMISSION"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("OBJECT_PERMISSION", typeof(int));
            }

            if (!rdsObjectAccess.Tables[0].Columns.Contains("SEC_MESSAGE"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("SEC_MESSAGE", typeof(string));
            }

            if (!rdsObjectAccess.Tables[0].Columns.Contains("WF_TEAM_ID"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("WF_TEAM_ID", typeof(int));
            }

            if (!rdsObjectAccess.Tables[0].Columns.Contains("WF_RUN_ID"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("WF_RUN_ID", typeof(int));
            }

            if (!rdsObjectAccess.Tables[0].Columns.Contains("GENO_KEY"))
            {
                // Unlike the other added columns, GENO_KEY keeps any value already present; the
                // reset loop below only fills it when it is empty.
                rdsObjectAccess.Tables[0].Columns.Add("GENO_KEY", typeof(int));
            }

            if (!rdsObjectAccess.Tables[0].Columns.Contains("GENEALOGY_STRING"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("GENEALOGY_STRING", typeof(string));
            }

            if (!rdsObjectAccess.Tables[0].Columns.Contains("USER_IN_ACTIVE"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("USER_IN_ACTIVE", typeof(int));
            }

            if (!rdsObjectAccess.Tables[0].Columns.Contains("SECURE_GENO"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("SECURE_GENO", typeof(int));
            }

            if (!rdsObjectAccess.Tables[0].Columns.Contains("IS_WF_RES"))
            {
                rdsObjectAccess.Tables[0].Columns.Add("IS_WF_RES", typeof(int));
            }

            // ........... Set the properties fields of rdsObjectAccess
            DataColumn[] drObjectId = new DataColumn[1];
            drObjectId[0] = rdsObjectAccess.Tables[0].Columns["OBJECT_ID"];
            // Setting the primary key throws if OBJECT_ID holds duplicate or null values, so each
            // object may appear only once in the table.
            rdsObjectAccess.Tables[0].PrimaryKey = drObjectId;
            // Commits the added columns and any pending edits so the rows are in the Unchanged
            // state before the reset and the check write to them.
            rdsObjectAccess.AcceptChanges();
            drObjectId = null;

            // Rows start allowed: the Stage check only refuses users outside the active stage.
            foreach (DataRow dr in rdsObjectAccess.Tables[0].Rows)
            {
                // Resetting the workflow fields on every call keeps values left by an earlier
                // check on the same dataset from reaching this one.
                dr["OBJECT_PERMISSION"] = 1;
                dr["WF_TEAM_ID"] = 0;
                dr["WF_RUN_ID"] = 0;
                // A GENO_KEY that is DBNull gives an empty string through ToString and is set to
                // 0; any existing key reaches the check untouched.
                if (dr["GENO_KEY"].ToString().Length == 0)
                {
                    dr["GENO_KEY"] = 0;
                }
                dr["USER_IN_ACTIVE"] = 0;
                dr["SECURE_GENO"] = 0;
                dr["IS_WF_RES"] = 0;
                dr["SEC_MESSAGE"] = String.Empty;
            }

            // .............. check the object access
            SM_CheckSecurity(iObjectType, ref rdsObjectAccess, sLoginName, iObjectAccess, TypeOfSecurity.Stage);
            // The dataset was passed by ref to SM_CheckSecurity, so it is tested again here in
            // case the call replaced or emptied it; in that case the method reports access by
            // returning true at the end.
            if (rdsObjectAccess != null && rdsObjectAccess.Tables.Count > 0 && rdsObjectAccess.Tables[0].Rows.Count > 0)
            {
                // .................... get those rows with no access
                DataRow[] drNoAccess = rdsObjectAccess.Tables[0].Select("OBJECT_PERMISSION <> 1");
                // ..................... if these are some rows with no access then show the message
                if (drNoAccess.Length > 0)
                {
                    // Every row matched by the OBJECT_PERMISSION <> 1 filter is set to 0, so any
                    // other refusal value the check stored becomes a plain 0 for the caller.
                    foreach (DataRow dr in drNoAccess)
                    {
                        dr["OBJECT_PERMISSION"] = 0;
                    }
                    // false means at least one row was refused; the caller must inspect the rows
                    // to see which ones.
                    return false;
                }
                return true;
            }
            // Reached when the check left no rows or no table; this is treated as allowed.
            return true;
        }

        /// <summary> 
        /// Uses:           1) To View and Check the access rights. 
        /// Parameters:
        ///                 i) iObjectId  : Object Id for which sercurity has to be checked.
        /// Return Values:  true/false if the user has access.
        /// </summary>
        public bool SM_CheckLinkedObjectWF
        (
           CSecurity.SecurityObjectType iObjectType,
           int iObjectID,
           string sLoginName,
           SecurityAccess iObjectAccess,
           ref List<string> rlError
        )
        {
            // Wraps a single object ID in a one-row table with the columns the table form uses,
            // then turns its result into a bool and an error message. rlError must be a non-null
            // list, because messages are added to it.
            DataSet rdsObjectAccess = new DataSet();
            DataTable rdtObjectAccess = new DataTable();

            try
            {
                // ........... check the object id exist then form the dataset based on the object id 
                if (iObjectID <= 0)
                {
                    // Zero and negative IDs are rejected before any table is built. The message
                    // goes to rlError and the check is not run.
                    rlError.Add("Object Id can not less than 0");
                    return false;
                }

                // ........... Creating the columns for the datatable 
                rdtObjectAccess.Columns.Add("OBJECT_ID", typeof(int));
                rdtObjectAccess.Columns.Add("OBJECT_PERMISSION", typeof(int));
                rdtObjectAccess.Columns.Add("SEC_MESSAGE", typeof(string));
                rdtObjectAccess.Columns.Add("GENEALOGY_STRING", typeof(string));
                rdtObjectAccess.Columns.Add("WF_TEAM_ID", typeof(int));
                rdtObjectAccess.Columns.Add("WF_RUN_ID", typeof(int));
                rdtObjectAccess.Columns.Add("GENO_KEY", typeof(int));
                rdtObjectAccess.Columns.Add("USER_IN_ACTIVE", typeof(int));
                rdtObjectAccess.Columns.Add("SECURE_GENO", typeof(int));
                rdtObjectAccess.Columns.Add("IS_WF_RES", typeof(int));

                // .......... Creating primary key for the table
                DataColumn[] drObjectId = new DataColumn[1];
                drObjectId[0] = rdtObjectAccess.Columns["OBJECT_ID"];
                // The table form sets the same key again; a single row always satisfies its
                // uniqueness rule.
                rdtObjectAccess.PrimaryKey = drObjectId;


                rdsObjectAccess.Tables.Add(rdtObjectAccess);
                rdsObjectAccess.AcceptChanges();
                drObjectId = null;

                DataRow objectRow = rdsObjectAccess.Tables[0].NewRow();
                objectRow["OBJECT_ID"] = iObjectID;
                // OBJECT_PERMISSION starts at 0 here, but the table form overwrites it with 1
                // before checking, so this value never reaches SM_CheckSecurity. SECURE_GENO is
                // left unset because the table form also fills it.
                objectRow["OBJECT_PERMISSION"] = 0;
                objectRow["WF_TEAM_ID"] = 0;
                objectRow["WF_RUN_ID"] = 0;
                // GENO_KEY 0 is a non-empty value, so the table form keeps it and the check runs
                // with geno key 0 for this object.
                objectRow["GENO_KEY"] = 0;
                objectRow["USER_IN_ACTIVE"] = 0;
                objectRow["IS_WF_RES"] = 0;
                objectRow["SEC_MESSAGE"] = String.Empty;
                objectRow["GENEALOGY_STRING"] = String.Empty;
                rdsObjectAccess.Tables[0].Rows.Add(objectRow);
                rdsObjectAccess.AcceptChanges();

                // ........ call the sm_check
                if (!this.SM_CheckLinkedObjectWF(iObjectType, ref rdsObjectAccess, sLoginName, iObjectAccess) && rdsObjectAccess != null && rdsObjectAccess.Tables.Count > 0 && rdsObjectAccess.Tables[0].Rows.Count > 0 && rdsObjectAccess.Tables[0].Rows[0]["OBJECT_PERMISSION"].ToString().Length > 0 && Convert.ToInt32(rdsObjectAccess.Tables[0].Rows[0]["OBJECT_PERMISSION"].ToString()) != 1)
                {
                    // For this one-row table, the table form returns false only when the row's
                    // permission is not 1, and it then sets that permission to 0. This branch
                    // therefore passes on the SEC_MESSAGE text left by SM_CheckSecurity.
                    rlError.Add(rdsObjectAccess.Tables[0].Rows[0]["SEC_MESSAGE"].ToString());

                    return false;
                }
                // Also reached when the table form returns false but the row's permission reads 1
                // or is empty, so only a stored refusal produces false here.
                return true;
            }
            finally
            {
                // Only local references are cleared; the dataset was created here and is not
                // handed back.
                rdsObjectAccess = null;
                rdtObjectAccess = null;
            }
        }
        #endregion

        #region GenerateSecDataSet

        /// <summary>
        /// Replaces rdsSecurity with a new dataset that holds an empty SEC_RES_PROPERTY table. When
        /// a query is chosen, it also holds a copy of the selected database table under the name
        /// SEC_RIGHTS_DEF_PROP. Any failure returns false with the exception message in rlMsg[0],
        /// so rlMsg must have at least one slot.
        /// </summary>
        public bool GenerateSecDataSet(ref DataSet rdsSecurity, int iObject_Type, int iSecurity_Res_Type, ref string[] rlMsg)
        {
            string[] strSql = null;
            DataSet dsTemp = null;
            string strTableName = string.Empty;
            CDBManager oDBManager = new CDBManager();
            try
            {
                // Whatever dataset the caller passed in is discarded; after this line rdsSecurity
                // is always a new object.
                rdsSecurity = new DataSet();
                // These are the column names that GetGroupBasedSecurity reads, from row 0 and from
                // each row of SEC_RES_PROPERTY.
                rdsSecurity.Tables.Add("SEC_RES_PROPERTY");
                rdsSecurity.Tables["SEC_RES_PROPERTY"].Columns.Add("GU_NAME", typeof(string));
                rdsSecurity.Tables["SEC_RES_PROPERTY"].Columns.Add("OBJECT_TYPE", typeof(int));
                rdsSecurity.Tables["SEC_RES_PROPERTY"].Columns.Add("GENO_OBJECT_ID", typeof(int));
                rdsSecurity.Tables["SEC_RES_PROPERTY"].Columns.Add("SEC_TYPE", typeof(int));
                rdsSecurity.Tables["SEC_RES_PROPERTY"].Columns.Add("SEC_RES_TYPE", typeof(int));
                rdsSecurity.Tables["SEC_RES_PROPERTY"].Columns.Add("APPLY_TO_SAME_LGS", typeof(int));
                rdsSecurity.Tables["SEC_RES_PROPERTY"].Columns.Add("APPLY_TO_ALL_CGO", typeof(int));
                rdsSecurity.Tables["SEC_RES_PROPERTY"].Columns.Add("IS_MULTY", typeof(int));
                rdsSecurity.Tables["SEC_RES_PROPERTY"].Columns.Add("SEC_INHERITANCE", typeof(int));
                rdsSecurity.Tables["SEC_RES_PROPERTY"].Columns.Add("EDITED_BY", typeof(string));
                rdsSecurity.AcceptChanges();
                // Only one statement is sent to GetData, so the array has a single slot.
                strSql = new string[1];
                dsTemp = new DataSet();
                //........................this condition is "Default user group security" TYPE res_type =1
                if (iSecurity_Res_Type == (int)Security_Res_Type.Group)
                {
                    // The table is picked first by resource type and, for default-property and
                    // object-level security, also by object type. Every query filters its key
                    // column on -2, and the result's columns and any matching rows are what gets
                    // copied.
                    strSql[0] = " SELECT * FROM SEC_GENEALOGY_USER_GRP WHERE GENO_KEY = -2";
                }
                //..............................THIS CONDITION IS FOR "DEFAULT USER SECURITY "TYPE res_type=2
                else if (iSecurity_Res_Type == (int)Security_Res_Type.User)
                {
                    strSql[0] = " SELECT * FROM SEC_GENEALOGY_USER  WHERE GENO_KEY = -2";
                }
                //....................................THIS CONDITION DEAL WITH TYPE "GENEALOGY SECURITY"res_type=TYPE		
                else if (iSecurity_Res_Type == (int)Security_Res_Type.Default_Property)
                {

                    // Default-property queries read one DP_LEVEL table per object type; any object
                    // type outside these five leaves the query slot unset.
                    if (iObject_Type == (int)CSecurity.SecurityObjectType.Documents)
                    {
                        strSql[0] = " SELECT * FROM DP_LEVEL_DOC  WHERE GENO_KEY = -2";
                    }
                    else if (iObject_Type == (int)CSecurity.SecurityObjectType.Part)
                    {
                        strSql[0] = " SELECT * FROM DP_LEVEL_PART  WHERE GENO_KEY = -2";
                    }
                    else if (iObject_Type == (int)CSecurity.SecurityObjectType.Task)
                    {
                        strSql[0] = " SELECT * FROM DP_LEVEL_TASK  WHERE GENO_KEY = -2";
                    }
                    else if (iObject_Type == (int)CSecurity.SecurityObjectType.Project)
                    {
                        strSql[0] = " SELECT * FROM DP_LEVEL_PROJECT  WHERE GENO_KEY = -2";
                    }
                    else if (iObject_Type == (int)CSecurity.SecurityObjectType.ProductStructure)
                    {
                        strSql[0] = " SELECT * FROM  DP_LEVEL_BOM  WHERE GENO_KEY = -2";
                    }
                }
                //.................................THIS CONDITION DEAL PARTICIULAR OBJECT SECURITY
                else if (iSecurity_Res_Type == (int)Security_Res_Type.ObjectUser && iObject_Type == (int)CSecurity.SecurityObjectType.Documents)
                {
                    // Object-level user and group queries are only chosen for Documents; other
                    // object types with these resource types get no query.
                    strSql[0] = " SELECT * FROM SEC_OBJECT_USER WHERE OBJECT_ID = -2";
                }
                else if (iSecurity_Res_Type == (int)Security_Res_Type.ObjectGroup && iObject_Type == (int)CSecurity.SecurityObjectType.Documents)
                {
                    strSql[0] = " SELECT * FROM SEC_OBJECT_USER_GRP WHERE OBJECT_ID = -2";
                }

                // A copy of the returned table is added because a DataTable can belong to only one
                // DataSet, and the original still belongs to dsTemp.
                dsTemp = oDBManager.GetData(strSql);
                if (dsTemp != null && dsTemp.Tables.Count > 0)
                {
                    // The table is renamed before copying so the copy carries the
                    // SEC_RIGHTS_DEF_PROP name that the save helpers look up.
                    dsTemp.Tables[0].TableName = "SEC_RIGHTS_DEF_PROP";
                    DataTable dtTemp = dsTemp.Tables["SEC_RIGHTS_DEF_PROP"].Copy();
                    rdsSecurity.Tables.Add(dtTemp);
                    rdsSecurity.AcceptChanges();
                }

                // true is returned even when no rights table was added, for example when GetData
                // returned no tables.
                return true;
            }
            catch (Exception err)
            {
                // Errors are reported through rlMsg instead of being thrown; the caller must check
                // the return value.
                rlMsg[0] = err.Message;
                return false;
            }
            finally
            {
                strSql = null;
                dsTemp = null;
                oDBManager = null;
            }
        }

        #endregion
    		
		
		#region SaveSecurity
		/// <summary>
		/// Collects SQL statements from the group, user and default-property datasets into alQuery
		/// and runs them all in one ExecuteSQLDirectly call. When the inheritance setting asks for
		/// logging, it records the genealogy properties from before and after the save. A failure
		/// returns false with a message in rlMsg[0]. The CDBManager's database is closed in the
		/// finally block.
		/// </summary>
		public bool SaveSecurity(DataSet rdsGroupSecurity, DataSet rdsUserSecurity, DataSet rdsDefaultProperty, ref string[] rlMsg)
		{
			ArrayList alQuery = null;
			string strTableName=string.Empty;
			string[] strQuery, strStringQuery;
			// One CDBManager is passed by ref to every helper, so all reads and the final write go
			// through the same manager.
			CDBManager oDBManager = new CDBManager();
			int iSuccess = -1;
            try
            {
                // Each helper appends statements to this list, and the order of the appends is the
                // order in which the statements run.
                alQuery = new ArrayList();

                //........................ get the alquery set from group security
                if (rdsGroupSecurity != null && rdsGroupSecurity.Tables.Count > 0 && rdsGroupSecurity.Tables[0].Rows.Count > 0)
                {
                    // Group statements are added first, then user statements, and default-property
                    // statements last.
                    GetGroupBasedSecurity(rdsGroupSecurity, ref alQuery, ref oDBManager);
                }
                //........................ get the alquery set from user security
                if (rdsUserSecurity != null && rdsUserSecurity.Tables.Count > 0 && rdsUserSecurity.Tables[0].Rows.Count > 0)
                {
                    GetUserBasedSecurity(rdsUserSecurity, ref alQuery, ref oDBManager);
                }

                #region GetLogDetails

                string sLoginName = string.Empty;
                string sIPAddress = string.Empty;
                // Login name and IP address come from the first LOG_DETAILS row and are only used
                // by LogCreation. Both stay empty when the table or the LOGIN_NAME column is
                // absent.
                if (rdsDefaultProperty != null && rdsDefaultProperty.Tables.Contains("LOG_DETAILS") && rdsDefaultProperty.Tables["LOG_DETAILS"].Columns.Contains("LOGIN_NAME"))
                {
                    if (rdsDefaultProperty.Tables["LOG_DETAILS"].Rows[0]["LOGIN_NAME"] != null)
                    {
                        // A DBNull value passes the null test and becomes an empty string through
                        // ToString.
                        sLoginName = rdsDefaultProperty.Tables["LOG_DETAILS"].Rows[0]["LOGIN_NAME"].ToString();
                    }
                    if (rdsDefaultProperty.Tables["LOG_DETAILS"].Rows[0]["IP_ADDRESS"] != null)
                    {
                        sIPAddress = rdsDefaultProperty.Tables["LOG_DETAILS"].Rows[0]["IP_ADDRESS"].ToString();
                    }
                }

                #endregion GetLogDetails

                DataSet rdsOldSecurity = new DataSet();
                DataSet rdsNewSecurity = new DataSet();
                // Both default to 0, and TryParse leaves them at 0 for text that is not a whole
                // number, so a missing setting means no logging and geno key 0.
                int iSecInheritance = 0;
                int iGenoKey = 0;
                if (rdsDefaultProperty != null && rdsDefaultProperty.Tables.Count > 0 &&
                    rdsDefaultProperty.Tables.Contains("SEC_RES_PROPERTY") && rdsDefaultProperty.Tables["SEC_RES_PROPERTY"].Rows.Count > 0)
                {
                    if (rdsDefaultProperty.Tables["SEC_RES_PROPERTY"].Columns.Contains("SEC_INHERITANCE"))
                    {
                        int.TryParse(rdsDefaultProperty.Tables["SEC_RES_PROPERTY"].Rows[0]["SEC_INHERITANCE"].ToString(), out iSecInheritance);
                    }
                    if (rdsDefaultProperty.Tables["SEC_RES_PROPERTY"].Columns.Contains("GU_NAME"))
                    {
                        // GU_NAME on the first SEC_RES_PROPERTY row is read as the genealogy key
                        // whose properties are snapshotted; for example, "15" gives iGenoKey 15.
                        int.TryParse(rdsDefaultProperty.Tables["SEC_RES_PROPERTY"].Rows[0]["GU_NAME"].ToString(), out iGenoKey);
                    }
                }
                // The old snapshot is read before any statement is executed, so it holds the
                // values from before this save; LogCreation compares it with the snapshot read
                // after the batch. It is read even when logging is off or nothing will be saved.
                GetGenealogyProperties(iGenoKey, ref rdsOldSecurity, ref strTableName, ref oDBManager);

                //............. get default popup properties and updated into database.
                if (rdsDefaultProperty != null && rdsDefaultProperty.Tables.Count > 0 && rdsDefaultProperty.Tables[0].Rows.Count > 0)
                {
                    //................. get the default property.
                    GetDefaultPropertiesBasedSecurity(rdsDefaultProperty, ref alQuery, ref oDBManager);
                }

                // With nothing to save, the method returns true without executing anything; the
                // finally block still closes the database.
                if (alQuery.Count == 0)
                {
                    return true;
                }

                // strStringQuery is sized to match and is passed by ref to ExecuteSQLDirectly
                // together with the statements.
                strQuery = new string[alQuery.Count];
                strStringQuery = new string[alQuery.Count];
                // CopyTo into a string array needs every list entry to be a string;
                // CreateQueryForUserGroup adds StringBuilder output converted with ToString.
                alQuery.CopyTo(strQuery);


                //................ execute the strings directly
                iSuccess = oDBManager.ExecuteSQLDirectly(strQuery, ref strStringQuery, ref strTableName);

                //............... check the execution is success or failure.
                if (iSuccess != (int)CSecurity.DBStatus.Success)
                {
                    // On failure, the message is whatever ExecuteSQLDirectly wrote into
                    // strTableName through its ref parameter.
                    rlMsg[0] = strTableName;
                    return false;
                }

                //..................... log properties.
                if (iSecInheritance == (int)CSecurity.InheritenceType.WithLog)
                {
                    //..................... get genealogy properties.
                    GetGenealogyProperties(iGenoKey, ref rdsNewSecurity, ref strTableName, ref oDBManager);
                    // The new snapshot is only read after the batch succeeded, so only completed
                    // saves are logged. LogCreation receives both snapshots and the login details
                    // read earlier.
                    LogCreation(iGenoKey, rdsOldSecurity, rdsNewSecurity, ref strTableName, ref oDBManager, sIPAddress, sLoginName);
                }

                // The result does not depend on whether logging ran.
                return true;
            }
            catch (Exception err)
            {
                // Any exception, including one from the helpers or from reading LOG_DETAILS, ends
                // the save with its message in rlMsg[0]; statements that ExecuteSQLDirectly
                // already ran are not rolled back here.
                rlMsg[0] = err.Message;
                return false;
            }
            finally
            {
                strQuery = null;
                strStringQuery = null;
                // CloseDatabase runs on every path, including the early return for an empty list
                // and the catch.
                oDBManager.CloseDatabase();
                oDBManager = null;
            }
        }
        #endregion
       
		
		#region User Group
        /// <summary>
        /// to get the user group based security
        /// </summary>
        /// <param name="rdsGroupSecurity"> dataset parameter-security parameters</param>
        /// <param name="oQuery">arraylist parameter-output param for query results</param>
        /// <param name="oDBManager">CDBManager  parameter-to get teh data</param>
        private void GetGroupBasedSecurity(DataSet rdsGroupSecurity, ref ArrayList oQuery, ref CDBManager oDBManager)
        {
            // Builds group statements in one of two modes. When APPLY_TO_SAME_LGS is 1, the rights
            // go to every genealogy node that shares the selected node's LEVEL_NUMBER and
            // LEVEL_CODE. Otherwise only GENO_OBJECT_ID is used, and SEC_TYPE decides between
            // genealogy-level and object-level statements. Shared settings come from row 0, while
            // group, IS_MULTY and inheritance come from each row.
            int iObject_Type = 0;
            int iSecurity_Type = 0;
            int iGenoObjectId = 0;
            int iMulty = 0;
            int iSecurityForCGO = 0;
            int iApplyToAllCGO = 0;
            int iGroupCode = 0;
            int iInheritenceType = 0;
            DataRow[] drcheck = null;
            string[] strQ = null;
            string strTemp = string.Empty;
            DataSet dsTemp = null;
            DataSet dsLevels = null;
            // Stays -1 when OBJECT_TYPE matches none of the five mapped types, and that -1 then
            // goes into the GENEALOGY query.
            int iGenoObject = -1;
            try
            {
                // Both named tables must exist; a missing name gives a null table and the Rows
                // access throws.
                if (
                        rdsGroupSecurity != null &&
                            rdsGroupSecurity.Tables.Count > 0 &&
                            rdsGroupSecurity.Tables["SEC_RES_PROPERTY"].Rows.Count > 0 &&
                            rdsGroupSecurity.Tables["SEC_RIGHTS_DEF_PROP"].Rows.Count > 0
                   )
                {
                    //...........the dataset col:apply_to_same_lgs.
                    int.TryParse(rdsGroupSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["APPLY_TO_SAME_LGS"].ToString(), out iSecurityForCGO);
                    //............the dataset coloumn :SEC_INHERITANCE.
                    int.TryParse(rdsGroupSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["SEC_INHERITANCE"].ToString(), out iInheritenceType);

                    //.................the dataset col:SEC_TYPE
                    int.TryParse(rdsGroupSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["SEC_TYPE"].ToString(), out iSecurity_Type);

                    // ........... get the particular object id
                    //.................the dataset col:GENO_OBJECT_ID
                    int.TryParse(rdsGroupSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["GENO_OBJECT_ID"].ToString(), out iGenoObjectId);
                    // ..............the dataset col:OBJECT_TYPE
                    int.TryParse(rdsGroupSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["OBJECT_TYPE"].ToString(), out iObject_Type);

                    strQ = new string[3];
                    dsTemp = new DataSet();

                    //..........check the sacurity level for the cgo based security
                    if (iSecurityForCGO == 1)
                    {
                        //...get the GENO_KEY from the genealogy table
                        if (iObject_Type == (int)SecurityObjectType.Project)
                        {
                            // The security object type is translated to the genealogy's OBJECT
                            // code, because the two use separate enums.
                            iGenoObject = (int)Objects.Project;
                        }
                        else if (iObject_Type == (int)SecurityObjectType.ProductStructure)
                        {
                            iGenoObject = (int)Objects.ProductStructrue;
                        }
                        else if (iObject_Type == (int)SecurityObjectType.Documents)
                        {
                            iGenoObject = (int)Objects.Document;
                        }
                        else if (iObject_Type == (int)SecurityObjectType.Task)
                        {
                            iGenoObject = (int)Objects.Task;
                        }
                        else if (iObject_Type == (int)SecurityObjectType.Part)
                        {
                            iGenoObject = (int)Objects.Part;
                        }

                        // The inner query finds the selected node's LEVEL_NUMBER and LEVEL_CODE,
                        // and the join returns the GENO_KEY of every node with the same pair. For
                        // example, if node 40 sits at level 2 with code A, every level-2 node with
                        // code A is returned, including node 40 when its OBJECT matches.
                        strQ[0] = " SELECT GY.GENO_KEY FROM GENEALOGY " +
                                    " GY  INNER JOIN  (SELECT LEVEL_NUMBER,LEVEL_CODE,GENO_KEY FROM GENEALOGY WHERE" +
                                    " GENO_KEY =" + iGenoObjectId + "AND OBJECT =" + iGenoObject + ") " +
                                    " DS ON DS.LEVEL_NUMBER = GY.LEVEL_NUMBER AND DS.LEVEL_CODE = GY.LEVEL_CODE";
                        // dsTemp is only loaded in this mode; in the other mode it stays an empty
                        // DataSet and is not read.
                        dsTemp = oDBManager.GetData(strQ);
                    }

                    //...........run a loop to create a query based on the security level for all object for all usersgroups
                    for (int iLoop = 0; iLoop < rdsGroupSecurity.Tables["SEC_RES_PROPERTY"].Rows.Count; iLoop++)
                    {
                        //...........for the insert in the  sec tabble group id is required
                        int.TryParse(rdsGroupSecurity.Tables["SEC_RES_PROPERTY"].Rows[iLoop]["GU_NAME"].ToString(), out iGroupCode);
                        //.............for creating the column in the insert based on the user group or all default set.
                        int.TryParse(rdsGroupSecurity.Tables["SEC_RES_PROPERTY"].Rows[iLoop]["IS_MULTY"].ToString(), out iMulty);

                        //.................the dataset col:SEC_INHERITANCE
                        int.TryParse(rdsGroupSecurity.Tables["SEC_RES_PROPERTY"].Rows[iLoop]["SEC_INHERITANCE"].ToString(), out iInheritenceType);

                        // drcheck is reset on each pass so that a group with no rights row does
                        // not reuse the previous group's row.
                        drcheck = null;
                        // For example, GU_NAME "12" gives the filter USER_GROUP_ID=12; a GU_NAME
                        // that is not a number parses to 0, so the filter looks for group 0. Only
                        // the first matching rights row is used below.
                        drcheck = rdsGroupSecurity.Tables["SEC_RIGHTS_DEF_PROP"].Select("USER_GROUP_ID=" + iGroupCode);
                        if (drcheck != null && drcheck.Length > 0)
                        {
                            //.............. if Security at same Geno Object ID
                            if (iSecurityForCGO == 1)
                            {
                                // Each node from the same-level query gets its own call for this
                                // group, so a group with a rights row can add one statement per
                                // matching node.
                                if (dsTemp != null && dsTemp.Tables.Count > 0 && dsTemp.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow drObject in dsTemp.Tables[0].Rows)
                                    {
                                        /*INHERITANCE LEVEL*/
                                        if (iInheritenceType == (int)Security_Inheritance.To_Child)
                                        {
                                            // Child levels are collected per node so that
                                            // CreateQueryForUserGroup can write the selected
                                            // rights to each node listed in dsLevels.
                                            CollectGenealogyLevels(iInheritenceType, Convert.ToInt32(drObject["GENO_KEY"].ToString()), iObject_Type, ref dsLevels, ref oDBManager);
                                        }

                                        CreateQueryForUserGroup(iGroupCode, iSecurity_Type, iObject_Type, Convert.ToInt32(drObject["GENO_KEY"].ToString()), iInheritenceType, iMulty, drcheck[0], dsLevels, ref oQuery, ref oDBManager);
                                    }
                                }
                            }
                            else
                            {
                                // Without the same-level fan-out, SEC_TYPE chooses between
                                // genealogy-level statements and per-object statements for the
                                // single GENO_OBJECT_ID.
                                if (((int)CSecurity.Security_Type.Geno_Key == iSecurity_Type))
                                {
                                    //.............. Genealogy Security
                                    if (iInheritenceType == (int)Security_Inheritance.To_Child)
                                    {
                                        // Same as the fan-out path, but levels are collected only
                                        // below GENO_OBJECT_ID.
                                        CollectGenealogyLevels(iInheritenceType, iGenoObjectId, iObject_Type, ref dsLevels, ref oDBManager);
                                    }
                                    CreateQueryForUserGroup(iGroupCode, iSecurity_Type, iObject_Type, iGenoObjectId, iInheritenceType, iMulty, drcheck[0], dsLevels, ref oQuery, ref oDBManager);
                                }

                                if (((int)CSecurity.Security_Type.Object == iSecurity_Type))
                                {
                                    //............. Particular Object Security
                                    //............. get the apply to the sub objects, if objects owner appply to sub object
                                    int.TryParse(rdsGroupSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["APPLY_TO_ALL_CGO"].ToString(), out iApplyToAllCGO);
                                    // APPLY_TO_ALL_CGO is read from row 0, not from the current
                                    // group's row, so every group gets the same value.
                                    CreateQueryForUserGroupforObject(iGroupCode, iSecurity_Type, iObject_Type, iGenoObjectId, iInheritenceType, iMulty, iApplyToAllCGO, drcheck[0], dsLevels, ref oQuery, ref oDBManager);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Only the local references are cleared; the DataSets are not disposed.
                dsTemp = null;
                dsLevels = null;
            }
        }

        /// <summary>to creating the query for the user group</summary>
        /// <param name="iGroupCode">integer parameter-group code</param>
        /// <param name="iObject">integer parameter-objevt i(0/1) for Genealogy and Particular object</param>
        /// <param name="iObject_Type">integer parameter-object type for which issue the security</param>
        /// <param name="iGenoKey">integer paramater - geno key</param>
        /// <param name="iInheritance">integer parameter-InherIttance</param>
        /// <param name="iMulty">integer parameter-User/usergroup wise</param>
        /// <param name="drSelectedRow">datarow - selected feild in the panel</param>
        /// <param name="rdsLevels">dataset - inheited level datas</param>
        /// <param name="oQuery">arraylist parameter-output param for query results</param>
        /// <param name="oDBManager">CDBManager  parameter-to get teh data</param>
        private void CreateQueryForUserGroup
        (
            int iGroupCode, int iObject, int iObject_Type, int iGenoObject, int iInheritance, int iMulty,
            DataRow drSelectedRow, DataSet rdsLevels, ref ArrayList oQuery, ref CDBManager oDBManager
        )
        {
            // Builds at most one batch string per call for one group and appends it to oQuery.
            // With From_Parent it copies the parent node's rights row. With To_Child it writes the
            // selected rights to every node in rdsLevels. With None, or when From_Parent finds no
            // usable parent row, it writes the selected rights to iGenoObject itself.
            StringBuilder oStrBuilder = null;
            string sUpdate = string.Empty;
            string[] strQuery = null;
            DataSet rdsTemp = null;
            int iTemp = 0;
            string strTemp = string.Empty;
            string strData = string.Empty;
            // Set for From_Parent and cleared once the parent's values have produced a statement,
            // so it also decides whether the fallback block below runs.
            bool bPickParentValue = false;
            try
            {
                if (iInheritance == (int)Security_Inheritance.From_Parent)
                {
                    bPickParentValue = true;
                    // The query reads this group's SEC_GENEALOGY_USER_GRP row for the same object
                    // type on the node's parent, found through GENEALOGY.parent_geno_key.
                    strQuery = new string[1];

                    //..............To gEt ParentGenoKey Security
                    strQuery[0] = " select * from SEC_GENEALOGY_USER_GRP  where " +
                        "  geno_key in(SELECT parent_geno_key  FROM   genealogy WHERE  geno_key =" +
                        iGenoObject + ") and user_group_id =" + iGroupCode +
                        " AND OBJECT_TYPE=" + iObject_Type;
                    rdsTemp = oDBManager.GetData(strQuery);

                    if (rdsTemp != null && rdsTemp.Tables.Count > 0 && rdsTemp.Tables[0].Rows.Count > 0)
                    {
                        // Only the first parent row is used, and the column list is built from its
                        // values instead of drSelectedRow.
                        CreateColumnsforUserorGroup(rdsTemp.Tables[0].Rows[0], iMulty, iInheritance, bPickParentValue, ref sUpdate);

                        if (sUpdate.Length > 0)
                        {
                            // Drops the last character of the column list before it is placed in
                            // the SET clause.
                            sUpdate = sUpdate.Substring(0, sUpdate.Length - 1);
                            oStrBuilder = new StringBuilder();
                            // In T-SQL an IF without BEGIN and END covers only the next statement.
                            // The insert therefore runs only when the row is missing, and the
                            // update after it always runs, so the row exists before it is updated.
                            oStrBuilder.Append("if not exists (select distinct geno_key from SEC_GENEALOGY_USER_GRP where geno_key =" + iGenoObject + "and user_group_id=" + iGroupCode + "and OBJECT_TYPE=" + iObject_Type + ")"); //tbUsers
                            oStrBuilder.Append("insert into SEC_GENEALOGY_USER_GRP(geno_key,user_group_id,OBJECT_TYPE,is_modified)values(" + iGenoObject + "," + iGroupCode + "," + iObject_Type + ",0)");
                            // is_modified is copied from the parent row here, whereas the other
                            // branches stamp it with iGenoObject.
                            oStrBuilder.Append("update SEC_GENEALOGY_USER_GRP set " + sUpdate + ",is_modified =" + Convert.ToInt32((rdsTemp.Tables[0].Rows[0]["IS_MODIFIED"].ToString())) + " where geno_key =" + iGenoObject + " and user_group_id =" + iGroupCode + " "); //tbUsers
                            oStrBuilder.Append("and OBJECT_TYPE =" + iObject_Type + " ");

                            // The OR part extends the update to every row of this group and object
                            // type whose is_modified equals iGenoObject; AND binds tighter than
                            // OR, so the group and type filters apply to both halves. For example,
                            // iGenoObject 40 with group 7 and type 3 updates row 40/7/3 plus any
                            // group 7, type 3 rows stamped 40.
                            oStrBuilder.Append("or (geno_key in(SELECT  geno_key ");
                            oStrBuilder.Append("FROM  SEC_GENEALOGY_USER_GRP ");
                            oStrBuilder.Append("WHERE  is_modified = " + iGenoObject + " ");
                            oStrBuilder.Append("AND user_group_id = " + iGroupCode);
                            oStrBuilder.Append(" AND OBJECT_TYPE = " + iObject_Type + ")");
                            oStrBuilder.Append(" and user_group_id =" + iGroupCode + "and ");
                            oStrBuilder.Append("OBJECT_TYPE =" + iObject_Type + ")");
                            // Clearing the flag keeps the fallback block from replacing this
                            // statement with one built from drSelectedRow.
                            bPickParentValue = false;
                        }
                    }
                }
                else if (iInheritance == (int)Security_Inheritance.To_Child && drSelectedRow != null)
                {
                    // To_Child uses the selected rights row, so nothing is built for it when
                    // drSelectedRow is null.
                    CreateColumnsforUserorGroup(drSelectedRow, iMulty, iInheritance, bPickParentValue, ref sUpdate);

                    if (sUpdate.Length > 0)
                    {
                        sUpdate = sUpdate.Substring(0, sUpdate.Length - 1);
                        oStrBuilder = new StringBuilder();
                        // Without collected levels, To_Child produces no statement at all, because
                        // the empty builder is skipped when the batch is added.
                        if (rdsLevels != null && rdsLevels.Tables.Count > 0 && rdsLevels.Tables[0].Rows.Count > 0)
                        {
                            //................. need to admit the modified column as iGenoObject
                            for (iTemp = 0; iTemp < rdsLevels.Tables[0].Rows.Count; iTemp++)
                            {
                                if (strData.Length > 0)
                                {
                                    strData = rdsLevels.Tables[0].Rows[iTemp]["GENO_KEY"].ToString();
                                }
                                else
                                {
                                    strData = strData + "," + rdsLevels.Tables[0].Rows[iTemp]["GENO_KEY"].ToString();
                                }

                                // Each level row gets the same insert-if-missing and update pair,
                                // and all pairs are concatenated into one batch string with no
                                // separators between the statements.
                                oStrBuilder.Append("if not exists (select distinct geno_key from SEC_GENEALOGY_USER_GRP where geno_key =" + rdsLevels.Tables[0].Rows[iTemp]["GENO_KEY"].ToString() + "and user_group_id=" + iGroupCode + "and OBJECT_TYPE=" + iObject_Type + ")"); //tbUsers
                                oStrBuilder.Append("insert into SEC_GENEALOGY_USER_GRP(geno_key,user_group_id,OBJECT_TYPE,is_modified)values(" + rdsLevels.Tables[0].Rows[iTemp]["GENO_KEY"].ToString() + "," + iGroupCode + "," + iObject_Type + ",0)");
                                // Each descendant's is_modified is stamped with iGenoObject. The
                                // OR clause in the From_Parent and None statements matches this
                                // stamp to update those rows together. For example, pushing from
                                // node 40 stamps child nodes 41 and 42 with 40.
                                oStrBuilder.Append("update SEC_GENEALOGY_USER_GRP set " + sUpdate + ",is_modified =" + iGenoObject + " where geno_key =" + rdsLevels.Tables[0].Rows[iTemp]["GENO_KEY"].ToString() + " and user_group_id =" + iGroupCode + " "); //tbUsers
                                oStrBuilder.Append("and OBJECT_TYPE =" + iObject_Type + " ");

                            }
                        }
                    }
                }
                // Also runs for From_Parent when no parent row was found or its column list came
                // back empty, so the selected rights are used instead; bPickParentValue is still
                // true then and is passed on to CreateColumnsforUserorGroup.
                if (iInheritance == (int)Security_Inheritance.None || bPickParentValue == true)
                {
                    if (drSelectedRow != null)
                    {
                        CreateColumnsforUserorGroup(drSelectedRow, iMulty, iInheritance, bPickParentValue, ref sUpdate);

                        if (sUpdate.Length > 0)
                        {
                            sUpdate = sUpdate.Substring(0, sUpdate.Length - 1);
                            // A new builder replaces any earlier one, so when this block runs only
                            // its statement is sent.
                            oStrBuilder = new StringBuilder();
                            oStrBuilder.Append("if not exists (select distinct geno_key from SEC_GENEALOGY_USER_GRP where geno_key =" + iGenoObject + "and user_group_id=" + iGroupCode + "and OBJECT_TYPE=" + iObject_Type + ")"); //tbUsers
                            oStrBuilder.Append("insert into SEC_GENEALOGY_USER_GRP(geno_key,user_group_id,object_type,is_modified)VALUES(" + iGenoObject + "," + iGroupCode + "," + iObject_Type + ",0)");
                            // This is the same update shape as the From_Parent statement, except
                            // that is_modified is stamped with iGenoObject.
                            oStrBuilder.Append("update SEC_GENEALOGY_USER_GRP set " + sUpdate + ",is_modified =" + iGenoObject + " where geno_key =" + iGenoObject + " and user_group_id =" + iGroupCode + "and OBJECT_TYPE =" + iObject_Type + " "); //tbUsers

                            oStrBuilder.Append("or (geno_key in(SELECT  geno_key ");
                            oStrBuilder.Append("FROM  SEC_GENEALOGY_USER_GRP ");
                            oStrBuilder.Append("WHERE  is_modified = " + iGenoObject + " ");
                            oStrBuilder.Append("AND user_group_id = " + iGroupCode);
                            oStrBuilder.Append(" AND OBJECT_TYPE = " + iObject_Type + ")");
                            oStrBuilder.Append(" and user_group_id =" + iGroupCode + "and ");
                            oStrBuilder.Append("OBJECT_TYPE =" + iObject_Type + ")");
                        }
                    }
                }
                // Nothing is added when no branch built a statement, so oQuery only receives
                // non-empty batches.
                if (oStrBuilder != null && oStrBuilder.Length > 0)
                {
                    oQuery.Add(oStrBuilder.ToString());
                }
            }
            finally
            {
                // Only local references are cleared.
                oStrBuilder = null;
                rdsTemp = null;
                strQuery = null;
            }
        }
        #endregion
    }
}
