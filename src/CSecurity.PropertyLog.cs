/*
 * Builds the per-column assignment text for one security row (a user or group), and writes an
 * audit trail of changed genealogy default properties. CreateColumnsforUserorGroup first checks
 * every rights column name and value, then appends "NAME = value," pieces to a caller-owned
 * string; which columns it keeps depends on the inheritance mode, the multi-selection flag and the
 * inherited flag. For logging, GetGenealogyProperties uses GetPropertyNames to choose which
 * DP_LEVEL_DOC columns to read and gives each column a display caption. LogCreation compares those
 * captioned old values with a new data set and builds one sentence per row. WriteLog then stores
 * that sentence in OPERATION_LOG. CompileSQL strips and escapes every text value that these
 * methods place inside SQL quotes.
 */
using System;
using System.Data;
using System.Linq;
using WrenchSrvShared;

namespace WrenchBizLogic
{
    public partial class CSecurity
    {
       /// <summary>
       /// Appends to sQuery, a ref string the caller may carry across several rows, so text already
       /// in it is kept. Each piece is written straight after the previous one's trailing comma,
       /// and the result always ends with a comma. A null row leaves sQuery unchanged. An
       /// inheritance value outside the three handled modes runs only the validation pass and
       /// appends nothing.
       /// </summary>
       private void CreateColumnsforUserorGroup(DataRow rRow, int iMultySelection, int iInheritance, bool binherited, ref string sQuery) //Bugzid:000015
        {

            // Everything below, validation included, is skipped for a null row, so no exception is
            // raised for it.
            if (rRow != null)
            {
                // Validation pass over all columns, done before anything is appended, so a bad
                // column throws while sQuery is still untouched.
                for (int i = 0; i < rRow.Table.Columns.Count; i++)
                {
                    string sColumnName = rRow.Table.Columns[i].ColumnName;
                    // These six names are the fixed bookkeeping columns and are excluded both here
                    // and in every build loop below. The comparison is case-sensitive, so
                    // "ROWGUID" would be treated as a rights column.
                    if (sColumnName != "IS_MODIFIED" && sColumnName != "GENO_KEY" && sColumnName != "USER_GROUP_ID" && sColumnName != "IS_INHERITED" && sColumnName != "LOGIN_NAME" && sColumnName != "rowguid")
                    {
                        // The column name is later written into the output text as it stands, so
                        // it must pass IsRightsColumnName.
                        if (!IsRightsColumnName(sColumnName))
                        {
                            throw new ArgumentException("Invalid rights column name: " + sColumnName);
                        }
                        // DBNull and empty values give an empty string here and are allowed. They
                        // become the Unspecfiled value later.
                        string sValue = rRow[i].ToString();
                        long lValue;
                        // Any non-empty value must parse as a culture-invariant long. For example
                        // "1" and "-3" pass, while "1.5" or "yes" throw. Only integer text can
                        // reach the output.
                        if (sValue.Length > 0 && !long.TryParse(sValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out lValue))
                        {
                            throw new ArgumentException("Invalid value for rights column " + sColumnName);
                        }
                    }
                }

                // From_Parent mode: every rights column is written, whatever its value. Both
                // multi-selection branches below produce the same text.
                if (iInheritance == (int)Security_Inheritance.From_Parent)
                {
                    // Example: columns READ="1" and WRITE="" give "READ = 1,WRITE = " followed by
                    // the integer of SecurityAccessValues.Unspecfiled and " ,".
                    for (int i = 0; i < rRow.Table.Columns.Count; i++)
                    {

                        //To differenciate Store procedure columns & fixed columns
                        if (rRow.Table.Columns[i].ColumnName != "IS_MODIFIED" && rRow.Table.Columns[i].ColumnName != "GENO_KEY" && rRow.Table.Columns[i].ColumnName != "USER_GROUP_ID" && rRow.Table.Columns[i].ColumnName != "IS_INHERITED" && rRow.Table.Columns[i].ColumnName != "LOGIN_NAME" && rRow.Table.Columns[i].ColumnName != "rowguid")
                        {
                            if (iMultySelection == 1)
                            {
                                // When sQuery is empty the piece starts the string. Otherwise it
                                // is concatenated after the existing text, with no separator added
                                // beyond the previous trailing comma.
                                if (sQuery.Length == 0)
                                {
                                    if (rRow[i].ToString().Length > 0)
                                    {
                                        sQuery = rRow.Table.Columns[i].ColumnName + " = " + rRow[i].ToString() + ",";
                                    }
                                    else
                                    {
                                        // An empty value is replaced by the numeric Unspecfiled
                                        // member. Note the space before the comma in this form.
                                        sQuery = rRow.Table.Columns[i].ColumnName + " = " + (int)SecurityAccessValues.Unspecfiled + " ,";
                                    }
                                }
                                else if (rRow[i].ToString().Length > 0)
                                {
                                    sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = " + rRow[i].ToString() + ",";
                                }
                                else
                                {
                                    sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = " + (int)SecurityAccessValues.Unspecfiled + " ,";
                                }
                            }
                            else
                            {
                                if (sQuery.Length == 0)
                                {
                                    if (rRow[i].ToString().Length > 0)
                                    {
                                        sQuery = rRow.Table.Columns[i].ColumnName + " = " + rRow[i].ToString() + ",";
                                    }
                                    else
                                    {
                                        sQuery = rRow.Table.Columns[i].ColumnName + " = " + (int)SecurityAccessValues.Unspecfiled + " ,";
                                    }
                                }
                                else if (rRow[i].ToString().Length > 0)
                                {
                                    sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = " + rRow[i].ToString() + ",";
                                }
                                else
                                {
                                    sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = " + (int)SecurityAccessValues.Unspecfiled + " ,";
                                }
                            }
                        }
                    }
                }
                else if (iInheritance == (int)Security_Inheritance.To_Child)
                {
                    for (int i = 0; i < rRow.Table.Columns.Count; i++)
                    {

                        //To differenciate Store procedure columns & fixed columns
                        if (rRow.Table.Columns[i].ColumnName != "IS_MODIFIED" && rRow.Table.Columns[i].ColumnName != "GENO_KEY" && rRow.Table.Columns[i].ColumnName != "USER_GROUP_ID" && rRow.Table.Columns[i].ColumnName != "IS_INHERITED" && rRow.Table.Columns[i].ColumnName != "LOGIN_NAME" && rRow.Table.Columns[i].ColumnName != "rowguid")
                        {
                            if (iMultySelection == 1)
                            {
                                // The non-short-circuit | evaluates both comparisons. The result
                                // equals || here because ToString has no side effects.
                                if (rRow[i].ToString() == "0" | rRow[i].ToString() == "1")
                                {
                                    if (sQuery.Length == 0)
                                    {
                                        if (rRow[i].ToString().Length > 0)
                                        {
                                            sQuery = rRow.Table.Columns[i].ColumnName + " = " + rRow[i].ToString() + ",";
                                        }
                                        else
                                        {
                                            sQuery = rRow.Table.Columns[i].ColumnName + " = " + (int)SecurityAccessValues.Unspecfiled + " ,";
                                        }
                                    }
                                    else if (rRow[i].ToString().Length > 0)
                                    {
                                        sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = " + rRow[i].ToString() + ",";
                                    }
                                    else
                                    {
                                        sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = " + (int)SecurityAccessValues.Unspecfiled + " ,";
                                    }
                                }
                            }
                            else
                            {
                                if (sQuery.Length == 0)
                                {
                                    if (rRow[i].ToString().Length > 0)
                                    {
                                        sQuery = rRow.Table.Columns[i].ColumnName + " = " + rRow[i].ToString() + ",";
                                    }
                                    else
                                    {
                                        sQuery = rRow.Table.Columns[i].ColumnName + " = " + (int)SecurityAccessValues.Unspecfiled + " ,";
                                    }
                                }
                                else if (rRow[i].ToString().Length > 0)
                                {
                                    sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = " + rRow[i].ToString() + ",";
                                }
                                else
                                {
                                    sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = " + (int)SecurityAccessValues.Unspecfiled + " ,";
                                }
                            }
                        }
                    }
                }
                else if (iInheritance == (int)Security_Inheritance.None)
                {
                    for (int i = 0; i < rRow.Table.Columns.Count; i++)
                    {

                        //To differenciate Store procedure columns & fixed columns
                        if (rRow.Table.Columns[i].ColumnName != "IS_MODIFIED" && rRow.Table.Columns[i].ColumnName != "GENO_KEY" && rRow.Table.Columns[i].ColumnName != "USER_GROUP_ID" && rRow.Table.Columns[i].ColumnName != "IS_INHERITED" && rRow.Table.Columns[i].ColumnName != "LOGIN_NAME" && rRow.Table.Columns[i].ColumnName != "rowguid")
                        {

                            if (iMultySelection == 1)
                            {
                                // Because the value is "0" or "1" here, it is never empty, so the
                                // column is always appended in this branch.
                                if (rRow[i].ToString() == "0" | rRow[i].ToString() == "1")
                                {
                                    if (sQuery.Length == 0)
                                    {
                                        if (rRow[i].ToString().Length > 0)
                                        {
                                            sQuery = rRow.Table.Columns[i].ColumnName + " = " + rRow[i].ToString() + ",";
                                        }
                                    }
                                    else if (rRow[i].ToString().Length > 0)
                                    {
                                        sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = " + rRow[i].ToString() + ",";
                                    }
                                }
                                else
                                {
                                    // With binherited false, a value other than "0"/"1" is
                                    // skipped. With it true, the value is written, or Unspecfiled
                                    // when it is empty. Example: with binherited true, READ="2"
                                    // gives "READ = 2," and an empty READ gives "READ = " plus the
                                    // Unspecfiled integer and " ,".
                                    if (binherited == true) // Bugzid:15
                                    {
                                        if (sQuery.Length == 0)
                                        {
                                            if (rRow[i].ToString().Length > 0)
                                            {
                                                sQuery = rRow.Table.Columns[i].ColumnName + " = " + rRow[i].ToString() + ",";
                                            }
                                            else
                                            {
                                                sQuery = rRow.Table.Columns[i].ColumnName + " = " + (int)SecurityAccessValues.Unspecfiled + " ,";
                                            }
                                        }
                                        else if (rRow[i].ToString().Length > 0)
                                        {
                                            sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = " + rRow[i].ToString() + ",";
                                        }
                                        else
                                        {
                                            sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = " + (int)SecurityAccessValues.Unspecfiled + " ,";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (sQuery.Length == 0)
                                {
                                    if (rRow[i].ToString().Length > 0)
                                    {
                                        sQuery = rRow.Table.Columns[i].ColumnName + " = " + rRow[i].ToString() + ",";
                                    }
                                    else
                                    {
                                        sQuery = rRow.Table.Columns[i].ColumnName + " = " + (int)SecurityAccessValues.Unspecfiled + " ,";
                                    }
                                }
                                else if (rRow[i].ToString().Length > 0)
                                {
                                    sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = " + rRow[i].ToString() + ",";
                                }
                                else
                                {
                                    sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = " + (int)SecurityAccessValues.Unspecfiled + " ,";
                                }
                            }
                        }
                    }
                }

            }
        }
        private static bool IsRightsColumnName(string sColumnName)
        {
            return !string.IsNullOrEmpty(sColumnName) && !char.IsDigit(sColumnName[0]) &&
                   sColumnName.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$');
        }
        /// <summary>
        /// Removes every '|', doubles every single quote, then trims outer whitespace. Example:
        /// "O'Neil |" becomes "O'Neil " after the removal, then "O''Neil " after doubling, then
        /// "O''Neil" after the trim. A null input throws NullReferenceException. It is also used to
        /// normalise column names and captions before they are compared or shown.
        /// </summary>
        public string CompileSQL(string vsInput)
        {
            return vsInput.Replace("|", "").Replace("'", "''").Trim();
        }

        /// <summary>
        /// Get Property Name from DEF_PROP_LOG_FIELDS table
        /// Date 31-08-2012
        /// </summary>
        /// <param name="oDsPropertyNames"></param>
        /// <param name="sErr"></param>
        /// <param name="oDBManager"></param>
        /// <returns></returns>
        private int GetPropertyNames(ref DataSet oDsPropertyNames, ref string sErr, ref CDBManager oDBManager)
        {
            // GetData takes an array of statements. Only one is sent here.
            string[] sSQL = new string[1];
            int ireturn = -1;
            try
            {
                // Pairs each logged field name with its display property name, limited to
                // OBJECT_TYPE 0. Rows appear only where the field exists in both tables, because
                // of the inner join.
                sSQL[0] = "SELECT DEF_PROP_LOG_FIELDS.FIELD_NAME AS FIELD_NAME," +
                          "DOC_DEFAULTPROPERTIES.PROPERTYNAME AS PROPERTYNAME " +
                          "FROM DEF_PROP_LOG_FIELDS " +
                          " INNER JOIN DOC_DEFAULTPROPERTIES" +
                          " ON DOC_DEFAULTPROPERTIES.FIELDNAME=DEF_PROP_LOG_FIELDS.FIELD_NAME" +
                          " WHERE OBJECT_TYPE=0";

                // The caller's data set reference is replaced by the query result.
                oDsPropertyNames = oDBManager.GetData(sSQL);

                ireturn = 1;
            }
            catch
            {
                // Any exception ends up as -1. sErr is not filled, so a caller sees only the
                // return code.
                ireturn = -1;
            }
            return ireturn;
        }
        /// <summary>
        /// Get the  Old Property names and their values To compare/log creation
        /// Date 31-08-2012
        /// </summary>
        /// <param name="iGenoKey"></param>
        /// <param name="oDsOldPropertyValues"></param>
        /// <param name="sErr"></param>
        /// <param name="oDBManager"></param>
        /// <returns></returns>
        private int GetGenealogyProperties(int iGenoKey, ref DataSet oDsOldPropertyValues, ref string sErr, ref CDBManager oDBManager) // --Added by Bugzilla ID :0000533 for Incremental Genealogy
        {

            // Receives a comma-separated column list, for example "ADD_AS_RELEASED,START_WORKFLOW"
            // from two field rows.
            string fieldNames = string.Empty;
            string[] sSQL = new string[1];
            int iRet = -1;
            DataSet odsWorkflow = new DataSet();
            DataSet odsGeneologyvalues = new DataSet();
            try
            {
                // The field list comes from GetPropertyNames, so DP_LEVEL_DOC is read only for
                // columns that have a log mapping.
                iRet = GetPropertyNames(ref odsWorkflow, ref sErr, ref oDBManager);

                if (iRet == 1)
                {
                    // When there are no mapped fields, the method returns 1 but leaves
                    // oDsOldPropertyValues as the caller passed it.
                    if (odsWorkflow != null && odsWorkflow.Tables.Count > 0 && odsWorkflow.Tables[0].Rows.Count > 0)
                    {
                        for (int iRow = 0; iRow < odsWorkflow.Tables[0].Rows.Count; iRow++)
                        {
                            // The first name starts the list and each later one is joined with a
                            // comma. The result has no leading or trailing comma.
                            if (fieldNames == string.Empty)
                            {
                                fieldNames = odsWorkflow.Tables[0].Rows[iRow]["FIELD_NAME"].ToString();
                            }
                            else
                            {
                                fieldNames = fieldNames + "," +
                                              odsWorkflow.Tables[0].Rows[iRow]["FIELD_NAME"].ToString();
                            }
                        }
                        if (fieldNames != string.Empty)
                        {
                            // The raw FIELD_NAME values form the select list, and the integer key
                            // is added as a number.
                            sSQL[0] = "SELECT " + fieldNames + " FROM DP_LEVEL_DOC WHERE GENO_KEY =" + iGenoKey + "";

                            odsGeneologyvalues = oDBManager.GetData(sSQL);

                            // Second pass over the same mapping rows: each column that came back
                            // gets its Caption set to the cleaned PROPERTYNAME. LogCreation later
                            // uses these captions as the wording of the log.
                            for (int iRow = 0; iRow < odsWorkflow.Tables[0].Rows.Count; iRow++)
                            {
                                // The lookup uses the CompileSQL form of the field name. A column
                                // is relabelled only when that form matches a returned column
                                // name. Otherwise it keeps its default caption.
                                if (odsGeneologyvalues.Tables[0].Columns.Contains(CompileSQL(odsWorkflow.Tables[0].Rows[iRow]["FIELD_NAME"].ToString())))
                                {
                                    odsGeneologyvalues.Tables[0].Columns
                                    [CompileSQL(odsWorkflow.Tables[0].Rows[iRow]["FIELD_NAME"].ToString())].Caption =
                                    CompileSQL(odsWorkflow.Tables[0].Rows[iRow]["PROPERTYNAME"].ToString());
                                }
                            }

                            // The caller gets the captioned data set only after every caption is
                            // set.
                            oDsOldPropertyValues = odsGeneologyvalues;
                        }
                    }
                }
                else
                {
                    iRet = -1;
                }
            }
            catch
            {
                // Exceptions from either query, including a missing table in the result, end up as
                // -1 with sErr untouched.
                iRet = -1;
            }
            return iRet;
        }
        /// <summary>
        /// Audit Trails for Document
        /// CR_29_Log_Cloumns_Bugid_195
       /// Date: 2012-08-31 
        /// </summary>
        /// <param name="iGenoKey"></param>
        /// <param name="oDsOldPropertyValues"></param>
        /// <param name="oDsNewPropertyValues"></param>
        /// <param name="sErr"></param>
        /// <param name="oDBManager"></param>
        /// <param name="sIpAddress"></param>
        /// <param name="LoginName"></param>
        private void LogCreation(int iGenoKey, DataSet oDsOldPropertyValues, DataSet oDsNewPropertyValues, ref string sErr, ref CDBManager oDBManager, string sIpAddress, string LoginName)
        {
            // Bugzilla ID : 510 - Creating fixed fields for Additional Properties
            try
            {
                // Nothing is logged unless both data sets have at least one table with at least
                // one row.
                if (oDsOldPropertyValues != null && oDsOldPropertyValues.Tables.Count > 0 &&
                   oDsOldPropertyValues.Tables[0].Rows.Count > 0 && oDsNewPropertyValues != null &&
                   oDsNewPropertyValues.Tables.Count > 0 && oDsNewPropertyValues.Tables[0].Rows.Count > 0)
                {
                    // One log entry at most is written per row of the old table. strOperation is
                    // reset for each row.
                    for (int i = 0; i < oDsOldPropertyValues.Tables[0].Rows.Count; i++)
                    {
                        string strOperation = string.Empty;
                        // The columns of the old table drive the comparison. A column is compared
                        // only when the new table has a column with the same CompileSQL name.
                        // Columns outside the two named lists below are never logged.
                        for (int j = 0; j < oDsOldPropertyValues.Tables[0].Columns.Count; j++)
                        {
                            string columnName = string.Empty;
                            string strPropName = string.Empty;

                            // Normalised with CompileSQL, so the name matches the form used when
                            // captions were assigned.
                            columnName = CompileSQL(oDsOldPropertyValues.Tables[0].Columns[j].ColumnName.ToString());

                            if (oDsNewPropertyValues.Tables[0].Columns.Contains(columnName))
                            {
                                #region Booleans
                                // Flag columns: the change is described as enabled or disabled
                                // rather than by value.
                                if (columnName == "ADD_AS_RELEASED" || columnName == "START_WORKFLOW" ||
                                    columnName == "SEC_GENO_WF_RES" || columnName == "ENABLE_FILE_EDIT" ||
                                     columnName == "TRANSMITTAL_NEEDED" ||
                                     columnName == "RECEIPT_DETAILS" || columnName == "DELETE_MAILS" ||
                                     columnName == "IS_MANDATORY_APP_S_CODE" || columnName == "USER_REV_HISTORY"  // CR_29_Log_Cloumns_Bugid_195
                                     || columnName == "ADD_AS_FIRST_STAGE_RES" || columnName == "ENABLE_WRENCH_DRIVE")
                                {

                                    // The display name is the caption set by
                                    // GetGenealogyProperties, wrapped in single quotes. WriteLog
                                    // escapes the whole sentence again before inserting it.
                                    strPropName = "'" + CompileSQL(oDsOldPropertyValues.Tables[0].Columns[j].Caption.ToString()) + "'";

                                    // The old value is always read from the first row of the old
                                    // table. The new value compared against it comes from row i of
                                    // the new table.
                                    string oldValueProps = oDsOldPropertyValues.Tables[0].Rows[0][columnName] == DBNull.Value
                                                          ? string.Empty :
                                                           oDsOldPropertyValues.Tables[0].Rows[0][columnName].ToString();

                                    // Null or empty is treated as "0" on both sides, so a change
                                    // between null and 0 is not logged.
                                    if (oldValueProps == "" || oldValueProps == string.Empty)
                                    {
                                        oldValueProps = "0";
                                    }

                                    string newValueProps = oDsNewPropertyValues.Tables[0].Rows[i][columnName] == DBNull.Value ? string.Empty :
                                                           oDsNewPropertyValues.Tables[0].Rows[i][columnName].ToString();

                                    if (newValueProps == "" || newValueProps == string.Empty)
                                    {
                                        newValueProps = "0";
                                    }

                                    if (oldValueProps != newValueProps)
                                    {

                                        string changedTo = string.Empty;

                                        // The wording reads the new table's first row: "1" gives
                                        // enabled, and anything else, null included, gives
                                        // disabled. Example: old "0", new "1" with caption Start
                                        // Workflow gives 'Start Workflow' enabled.
                                        if (oDsNewPropertyValues.Tables[0].Rows[0][columnName] != DBNull.Value &&
                                            oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString() == "1")
                                        {
                                            changedTo = "enabled";

                                        }
                                        else
                                        {
                                            changedTo = "disabled";
                                        }

                                        // The first change starts the sentence and later ones are
                                        // joined with ", ". Example: "'Start Workflow' enabled,
                                        // 'Delete Mails' disabled".
                                        if (strOperation == string.Empty || strOperation == "")
                                        {
                                            strOperation = strPropName + " " + changedTo;
                                        }
                                        else
                                        {
                                            strOperation = strOperation + ", " + strPropName + " " + changedTo;
                                        }
                                    }
                                }// CR_29_Log_Cloumns_Bugid_195
                                #endregion

                                #region HardCoded Values
                                // CR_29_Log_Cloumns_Bugid_195
                                #region Changed
                                else if (columnName == "WORK_FLOW_TEAM_ID" || columnName == "SPECTER_DISPOSITION" ||
                                    columnName == "AUTO_TSK_LINK" || columnName == "DEF_TSK_GENO" ||
                                     columnName == "AUTO_TSK_LINK_BASED_ON" || columnName == "INC_REV_NO_ON_REPLACE" ||
                                     columnName == "STAMPS_TO_BE_PUT_ON")
                                {

                                    strPropName = "'" + CompileSQL(oDsOldPropertyValues.Tables[0].Columns[j].Caption.ToString()) + "'";

                                    string oldValueProps = oDsOldPropertyValues.Tables[0].Rows[0][columnName] == DBNull.Value
                                                          ? string.Empty :
                                                            oDsOldPropertyValues.Tables[0].Rows[0][columnName].ToString();

                                    string newValueProps = oDsNewPropertyValues.Tables[0].Rows[i][columnName] == DBNull.Value ? string.Empty :
                                                           oDsNewPropertyValues.Tables[0].Rows[i][columnName].ToString();

                                    // Here null and empty compare equal, but "0" and empty count
                                    // as a change, apart from the two skipped cases below.
                                    if (oldValueProps != newValueProps)
                                    {
                                        string changedTo = string.Empty;
                                        // continue in this branch moves on to the next column of
                                        // the inner loop, so nothing is added for that column.
                                        if (columnName == "WORK_FLOW_TEAM_ID")
                                        {
                                            // Skips the change in both directions between "0" and
                                            // empty.
                                            if (((oldValueProps == "0" && newValueProps == "") || (oldValueProps == "" && newValueProps == "0")))
                                            {
                                                continue; //stored procedure default value is 0, so not necessary to log but not logging throw error
                                            }

                                            string[] sSQL1 = new string[1];
                                            DataSet odsWF = new DataSet();
                                            int iWfTeamId = 0;
                                            // A value that does not parse leaves iWfTeamId at 0,
                                            // and the query then looks up team id 0.
                                            int.TryParse(oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString(), out iWfTeamId);
                                            sSQL1[0] = "SELECT WF_TEAM_NAME,WF_ID from WF_TEAM_MST where WF_TEAM_ID = " + iWfTeamId;
                                            odsWF = oDBManager.GetData(sSQL1);
                                            // When the team is not found, changedTo stays empty
                                            // and later becomes "removed".
                                            if (odsWF != null && odsWF.Tables.Count > 0 && odsWF.Tables[0].Rows.Count > 0)
                                            {
                                                changedTo = "changed to '" + odsWF.Tables[0].Rows[0]["WF_TEAM_NAME"].ToString().Trim() + "'";
                                            }
                                            else
                                            {
                                                changedTo = string.Empty;
                                            }

                                        }
                                        else if (columnName == "SPECTER_DISPOSITION")
                                        {
                                            // Only "0", "1" and "2" have texts. Any other value,
                                            // empty included, falls through to "removed".
                                            if (oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString() == "0")
                                            {
                                                changedTo = "changed to 'Not Possible to Attach Specter File'";
                                            }
                                            else if (oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString() == "1")
                                            {
                                                changedTo = "changed to 'Possible to attach Specter file and is optional'";
                                            }
                                            else if (oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString() == "2")
                                            {
                                                changedTo = "changed to 'It is must to attach a Specter file'";
                                            }
                                        }
                                        else if (columnName == "AUTO_TSK_LINK")
                                        {
                                            if (oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString() == "0")
                                            {
                                                changedTo = "changed to 'Not enabled'";
                                            }
                                            else if (oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString() == "1")
                                            {
                                                changedTo = "changed to 'Link'";
                                            }
                                            else if (oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString() == "2") 
                                            {
                                                changedTo = "changed to 'Refer'";
                                            }
                                        }
                                        else if (columnName == "DEF_TSK_GENO")
                                        {
                                            // Unlike the workflow team case, only the change from
                                            // "0" to empty is skipped. A change from empty to "0"
                                            // is still logged.
                                            if (oldValueProps == "0" && newValueProps == "")
                                            {
                                                continue; //stored procedure default value is 0, so not necessary to log but not logging throw error
                                            }
                                            string[] sSQL1 = new string[1];
                                            DataSet odsGeno = new DataSet();
                                            int iGenoKeyNew = -1;
                                            // A value that does not parse sets iGenoKeyNew to 0,
                                            // because TryParse writes 0 on failure. The lookup
                                            // then uses key 0.
                                            int.TryParse(oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString(), out iGenoKeyNew);
                                            sSQL1[0] = "SELECT GENEALOGY_STRING FROM GENEALOGY WHERE GENO_KEY=" + iGenoKeyNew;
                                            odsGeno = oDBManager.GetData(sSQL1);
                                            if (odsGeno != null && odsGeno.Tables.Count > 0 && odsGeno.Tables[0].Rows.Count>0)
                                            {
                                                changedTo = "changed to '" + odsGeno.Tables[0].Rows[0]["GENEALOGY_STRING"].ToString() + "'";
                                            }
                                            else
                                            {
                                                changedTo = string.Empty;
                                            }
                                        }
                                        else if (columnName == "AUTO_TSK_LINK_BASED_ON")
                                        {
                                            // A null new value skips the lookup and is logged as
                                            // "removed".
                                            if (oDsNewPropertyValues.Tables[0].Rows[0][columnName] != DBNull.Value)
                                            {
                                                int iAUTO_TSK_LINK_BASED_ON = -1;
                                                // Parsed so that the number can be compared with the
                                                // AUTO_TSK_LINK_BASED_ON column of the choice list
                                                // below.
                                                int.TryParse(oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString(), out iAUTO_TSK_LINK_BASED_ON);
                                                string[] sSQL1 = new string[1];
                                                DataSet odsAUTO_TSK_LINK_BASED_ON = new DataSet();
                                                //Bugzilla ID:    8492 for Additional Charac Fetching   
                                                sSQL1[0] = "SELECT  0 as SORT,'Reserved Document Number' as AUTO_TSK_LINK_BASED_ON_STRING," +
                                                           "-1 AS AUTO_TSK_LINK_BASED_ON " +
                                                           " UNION " +
                                                           " SELECT  1 as SORT,'Reserved Document Number and Sheet Number' as AUTO_TSK_LINK_BASED_ON_STRING," +
                                                           "-4 AS AUTO_TSK_LINK_BASED_ON " +
                                                           " UNION " +
                                                           " SELECT  2 as SORT,'Reserved Client Document Number' as AUTO_TSK_LINK_BASED_ON_STRING," +
                                                           "-2 AS AUTO_TSK_LINK_BASED_ON " +
                                                           " UNION " +
                                                           " SELECT  3 as SORT,'Reserved Vendor Document Number' as AUTO_TSK_LINK_BASED_ON_STRING," +
                                                           "-3 AS AUTO_TSK_LINK_BASED_ON " +
                                                           " UNION " +
                                                           " SELECT DISTINCT 4 as SORT, CHM.CHAR_NAME   as AUTO_TSK_LINK_BASED_ON_STRING,CHM.CHAR_ID AS AUTO_TSK_LINK_BASED_ON " +
                                                           " FROM CUSTOM_CLASS_CHAR_MSTR CCCM " +
                                                           " INNER JOIN  CUSTOM_OBJ_TYPE_CLASS_LINK CCM ON CCM.OBJ_TYPE=0 AND CCCM.CLASS_ID=CCM.CLASS_ID " +
                                                           "  INNER JOIN CUSTOM_CHAR_MSTR CHM ON CHM.CHAR_ID=CCCM.CHAR_ID " +
                                                           " WHERE " +
                                                           " CCM.OBJ_TYPE_ID=" + iGenoKey + " order by SORT,AUTO_TSK_LINK_BASED_ON_STRING";


                                                // The choice list has four fixed negative codes, -1,
                                                // -4, -2 and -3, each with a text. It also has one
                                                // row per characteristic linked through class links
                                                // of object type 0 to this genealogy key, where the
                                                // characteristic id is the code.
                                                odsAUTO_TSK_LINK_BASED_ON = oDBManager.GetData(sSQL1);
                                                if (odsAUTO_TSK_LINK_BASED_ON != null && odsAUTO_TSK_LINK_BASED_ON.Tables.Count > 0 && odsAUTO_TSK_LINK_BASED_ON.Tables[0].Rows.Count > 0)
                                                {
                                                    // DataTable.Select filters the in-memory result by
                                                    // the numeric code. The first match supplies the
                                                    // text. Example: a new value of -4 gives "changed to
                                                    // 'Reserved Document Number and Sheet Number'".
                                                    DataRow[] drGeno = odsAUTO_TSK_LINK_BASED_ON.Tables[0].Select("AUTO_TSK_LINK_BASED_ON=" + iAUTO_TSK_LINK_BASED_ON);
                                                    if (drGeno != null && drGeno.Length > 0)
                                                    {
                                                        // A matching row with a null text leaves changedTo
                                                        // empty, which is later logged as "removed".
                                                        if (drGeno[0]["AUTO_TSK_LINK_BASED_ON"] != DBNull.Value && drGeno[0]["AUTO_TSK_LINK_BASED_ON_STRING"] != DBNull.Value)
                                                        {
                                                            changedTo = "changed to '" + drGeno[0]["AUTO_TSK_LINK_BASED_ON_STRING"].ToString() + "'";
                                                        }

                                                    }
                                                    else
                                                    {
                                                        changedTo = string.Empty;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                changedTo = string.Empty;
                                            }
                                        }
                                        else if (columnName == "INC_REV_NO_ON_REPLACE")
                                        {
                                            // "1" and "2" both map to 'Prompt'. Other values fall
                                            // through to "removed".
                                            if (oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString() == "0")
                                            {
                                                changedTo = "changed to 'No'";
                                            }
                                            else if (oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString() == "1")
                                            {
                                                changedTo = "changed to 'Prompt'";
                                            }
                                            else if (oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString() == "2")
                                            {
                                                changedTo = "changed to 'Prompt'";
                                            }
                                        }
                                        else if (columnName == "STAMPS_TO_BE_PUT_ON")
                                        {
                                            // Only "0", "1" and "2" are mapped. For example, a
                                            // change from "0" to empty is logged as "'<caption>'
                                            // removed".
                                            if (oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString() == "0")
                                            {
                                                changedTo = "changed to 'Main document'";
                                            }
                                            else if (oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString() == "1")
                                            {
                                                changedTo = "changed to 'Specter'";
                                            }
                                            else if (oDsNewPropertyValues.Tables[0].Rows[0][columnName].ToString() == "2")
                                            {
                                                changedTo = "changed to 'Ask user'";
                                            }
                                        }
                                        // Any coded change that found no text, such as an unknown
                                        // code or a failed lookup, is reported as "removed".
                                        if (changedTo == string.Empty || changedTo == "")
                                        {
                                            changedTo = "removed";
                                        }
                                        if (strOperation == string.Empty || strOperation == "")
                                        {
                                            strOperation = strPropName + " " + changedTo;
                                        }
                                        else
                                        {
                                            strOperation = strOperation + ", " + strPropName + " " + changedTo;
                                        }
                                    }
                                }
                                #endregion

                                #endregion
                            }
                        }
                        // Only rows with at least one described change produce an entry. The
                        // genealogy key is logged with object id, revision and sub-master all 0.
                        if (strOperation != string.Empty && strOperation != "")
                        {
                            // The result and sErr from WriteLog are not checked. Any exception in
                            // this method goes to the empty catch below, and rows not yet
                            // processed are then skipped.
                            WriteLog(LogOperations.ManageGenoDefProperties, Objects.Document, 0, 0, iGenoKey, 0, strOperation, sIpAddress, LoginName, ref sErr, ref oDBManager);
                        }
                    }
                }

            }
            catch
            {
            }
        }
        /// <summary>
        /// Inserts one OPERATION_LOG row. It returns the ExecuteSQLDirectly result, or -1 with sErr
        /// set to the exception message when building the statement or executing it throws.
        /// </summary>
        private int WriteLog(LogOperations eLogOperation, Objects eObject, int iObject_ID, int iRevision_No, int iGenoKey, int iSubMaster,
                             string sComments, string sIpAddress, string LoginName, ref string sErr, ref CDBManager oDBManager)
        {
            string[] sSQL = new string[1];
            string[] sTmpSQL = new string[1];
            string sLogTime = string.Empty;
            int ireturn = -1;
            try
            {
                // Local server time is used, not UTC.
                DateTime dt = DateTime.Now;
                // A fixed en-US culture keeps the month abbreviation in English whatever the
                // thread culture is, for example "Mar" in the "yyyy/MMM/dd HH:mm:ss" pattern.
                sLogTime = dt.ToString("yyyy/MMM/dd HH:mm:ss", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                // The enum values and integer ids are written as numbers. The login, the
                // description and the IP address go through CompileSQL before they are placed
                // inside single quotes, so '|' characters are dropped and outer whitespace is
                // trimmed from the stored text.
                sSQL[0] = " INSERT INTO OPERATION_LOG(OPERATION_TYPE, OBJECT_TYPE, OBJECT_ID, REVISION_NO, " +
                          "  LOGIN_NAME, LOG_TIME, DESCRIPTION,GENO_KEY,SUBMASTER_ID,IP_ADDRESS) VALUES(" +
                          "" + (int)eLogOperation + "," + (int)eObject + "," + iObject_ID + "," + iRevision_No +
                          ",'" + CompileSQL(LoginName) + "','" + sLogTime + "','" + CompileSQL(sComments) + "'," + iGenoKey + "," +
                          iSubMaster + ",'" + CompileSQL(sIpAddress) + "')";

                // sTmpSQL is an out-style buffer that ExecuteSQLDirectly requires. Its content is
                // not used here.
                ireturn = oDBManager.ExecuteSQLDirectly(sSQL, ref sTmpSQL, ref sErr);
            }
            catch (Exception exp)
            {
                // Only the message is kept. The stack trace is dropped.
                sErr = exp.Message;
                ireturn = -1;
            }
            return ireturn;
        }
        public static partial class CSecurityMsg
        {
            /// <summary>
            /// Two-dimensional tables shared by every caller. They are declared here and filled by
            /// the static constructor in CSecurity.Definitions.cs.
            /// </summary>
            public static string[,] SecurityModuleRightsMsg;
            /// <summary>
            /// A static field with no initializer, so it is null until assigned. Elements are read
            /// by a row and column index pair.
            /// </summary>
            public static string[,] SecurityObjectRightsMsg;
            /// <summary>
            /// Also null until assigned. It shares the same two-index string layout.
            /// </summary>
            public static string[,] SecurityObjectColumns;
        }

    }
   
}
