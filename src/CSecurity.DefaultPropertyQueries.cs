/*
 * Builds SQL statement strings that set security permissions and appends them to a caller-owned
 * ArrayList passed by reference; the only database calls made here are reads through
 * oDBManager.GetData. GetDefaultPropertiesBasedSecurity reads the settings dataset, can widen the
 * work to every genealogy key on the same level, and, for To_Child inheritance, loads level data
 * through CollectGenealogyLevels before handing each key to CreateQueryForDefaultProperties.
 * CreateQueryForDefaultProperties passes the work to a builder for the object type.
 * CreateQueryForUserforObject writes per-user rows in SEC_OBJECT_USER, using QuoteColumnName and
 * FormatPermissionValue to turn each permission cell into a "[column] = value" piece.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using WrenchSrvShared;
using System.Text;
using System.Collections;
using System.Data.Common;
using System.Globalization;



namespace WrenchBizLogic
{
    public partial class CSecurity
    {
        //Function to store the permissions for a User.
        private void CreateQueryForUserforObject(string sLoginName, int iObject, int iObject_Type, int iObjectId, int iInheritance, int iMulty, int iApplyTo_CurrentGenoObjects,
                                                 DataRow oSelectedRow, DataSet rdsLevels, ref ArrayList oQuery, ref CDBManager oDBManager)
        {
            // Adds at most one batch per object id to oQuery. When iApplyTo_CurrentGenoObjects is
            // 0 the batch is for iObjectId alone. When it is 1 there is one batch for each
            // document that shares its GENO_KEY. Any other value adds nothing. iObject,
            // iInheritance and rdsLevels are not read by this method.
            StringBuilder sbQuery = null;
            string sProperty = string.Empty;
            string sSubQuery = string.Empty;
            string sInSubQuery = string.Empty;
            // Doubling single quotes keeps the login name inside the '...' literals of the
            // statements below; for example ab'c becomes ab''c.
            sLoginName = sLoginName == null ? null : sLoginName.Replace("'", "''");
            try
            {
            // The value 0 targets only the given object; the value 1 is handled by the else-if
            // branch further down.
            if (iApplyTo_CurrentGenoObjects == 0)   // Apply Rights only to selected Object ID
            {
                // A zero or negative id builds nothing, and oQuery is left as it was.
                if (iObjectId > 0)
                {
                    if (oSelectedRow != null)
                    {
                        // Every column other than IS_MODIFIED, OBJECT_ID, OBJECT_TYPE,
                        // IS_INHERITED and LOGIN_NAME is treated as a permission column, so a new
                        // column in the row's table is written without any code change.
                        for (int i = 0; i < oSelectedRow.Table.Columns.Count; i++)
                        {
                            if (oSelectedRow.Table.Columns[i].ColumnName != "IS_MODIFIED" && oSelectedRow.Table.Columns[i].ColumnName != "OBJECT_ID" &&
                                oSelectedRow.Table.Columns[i].ColumnName != "OBJECT_TYPE" && oSelectedRow.Table.Columns[i].ColumnName != "IS_INHERITED" && oSelectedRow.Table.Columns[i].ColumnName != "LOGIN_NAME")
                            {
                                // With iMulty 1, only cells whose text is exactly "0" or "1" are
                                // written, and other columns keep their stored value. Otherwise
                                // every permission column is written, and an empty cell becomes 2.
                                // Example: for READ="1", WRITE="", DEL="0", iMulty 1 gives "[READ]
                                // = 1,[DEL] = 0,"; any other iMulty gives "[READ] = 1,[WRITE] = 2
                                // ,[DEL] = 0,".
                                if (iMulty == 1)
                                {
                                    if (oSelectedRow[i].ToString() == "0" || oSelectedRow[i].ToString() == "1")    // if Read/Write  permissions present then add to update query
                                    {
                                        if (sProperty.Length == 0)
                                        {
                                            if (oSelectedRow[i].ToString().Length > 0)
                                                sProperty = QuoteColumnName(oSelectedRow.Table.Columns[i].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[i].ToString()) + ",";
                                        }
                                        else
                                        {
                                            if (oSelectedRow[i].ToString().Length > 0)
                                                sProperty = sProperty + QuoteColumnName(oSelectedRow.Table.Columns[i].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[i].ToString()) + ",";
                                        }
                                    }
                                }
                                else
                                {
                                    // An empty cell covers DBNull, because its ToString() is an
                                    // empty string; it is written as the literal 2, not skipped.
                                    if (sProperty.Length == 0)
                                    {
                                        if (oSelectedRow[i].ToString().Length > 0)
                                            sProperty = QuoteColumnName(oSelectedRow.Table.Columns[i].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[i].ToString()) + ",";
                                        else
                                            sProperty = QuoteColumnName(oSelectedRow.Table.Columns[i].ColumnName) + " = 2 ,";
                                    }
                                    else
                                    {
                                        if (oSelectedRow[i].ToString().Length > 0)
                                            sProperty = sProperty + QuoteColumnName(oSelectedRow.Table.Columns[i].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[i].ToString()) + ",";
                                        else
                                            sProperty = sProperty + QuoteColumnName(oSelectedRow.Table.Columns[i].ColumnName) + " = 2 ,";
                                    }
                                }
                            }
                        }
                        // If no column qualified, sProperty stays empty and sbQuery stays null, so
                        // the check below adds nothing.
                        if (sProperty.Length > 0)
                        {
                            // In the non-multi case the last piece can be " = 2 ,". Trimming one
                            // character leaves "= 2 ", which is still valid SQL.
                            sProperty = sProperty.Substring(0, sProperty.Length - 1);   // Remove the last ',' in query

                            //If object is not there then create one
                            sbQuery = new StringBuilder();
                            // The insert must come before the update so that the update always
                            // finds a row. The new row starts with IS_MODIFIED 0, and the update
                            // then gives IS_MODIFIED the value of iObjectId. The three statements
                            // are joined with no separator into one string, which becomes one
                            // entry of oQuery.
                            sbQuery.Append("if not exists (select distinct OBJECT_ID from SEC_OBJECT_USER where OBJECT_ID =" + iObjectId +
                            "and LOGIN_NAME='" + sLoginName + "'and OBJECT_TYPE=" + iObject_Type + ")");
                            sbQuery.Append("insert into SEC_OBJECT_USER(OBJECT_ID,LOGIN_NAME,OBJECT_TYPE,IS_MODIFIED)VALUES(" + iObjectId + ",'" + sLoginName + "'," + iObject_Type + ",0)");
                            //Update the security information for the object
                            sbQuery.Append("update SEC_OBJECT_USER set " + sProperty + ",IS_MODIFIED =" + iObjectId + " where OBJECT_ID =" + iObjectId +
                            " and LOGIN_NAME ='" + sLoginName + "'and OBJECT_TYPE=" + iObject_Type + " ");
                        }
                    }
                    // Only a batch that was built in this call is added, because sbQuery starts as
                    // null.
                    if (sbQuery != null && sbQuery.Length > 0)
                    {
                        oQuery.Add(sbQuery.ToString());
                    }
                }
            }
            else if (iApplyTo_CurrentGenoObjects == 1)   // Apply same permissions to all the other objects having same genokey and level number and level code
            {
                //Get the object id's having same level number and level code
                DataSet rdsGenoKeys = null;

                // Only the Documents type looks up sibling objects. For any other type rdsGenoKeys
                // stays null and this branch adds nothing.
                if (iObject_Type == (int)SecurityObjectType.Documents)
                {
                    string[] sSQL = new string[1];
                    rdsGenoKeys = new DataSet();
                    // The subquery takes one GENO_KEY of the given document, and the outer query
                    // returns every document with that key. The given document itself is included,
                    // so it also gets a batch.
                    sSQL[0] = "SELECT IDOC_ID FROM DOC_INFO WHERE GENO_KEY = (SELECT TOP 1 GENO_KEY FROM DOC_INFO WHERE IDOC_ID = " + iObjectId + ")";
                    rdsGenoKeys = oDBManager.GetData(sSQL);
                }

                if (rdsGenoKeys != null && rdsGenoKeys.Tables.Count > 0 && rdsGenoKeys.Tables[0].Rows.Count > 0)
                {
                    for (int j = 0; j < rdsGenoKeys.Tables[0].Rows.Count; j++)
                    {
                        // Cleared for each sibling so that pieces from the previous document are
                        // not appended again.
                        sProperty = string.Empty;
                        iObjectId = -1;
                        // iObjectId is reused as the loop's current id. TryParse writes 0 when
                        // IDOC_ID is not an integer, and the > 0 test below then skips that row.
                        int.TryParse(rdsGenoKeys.Tables[0].Rows[j]["IDOC_ID"].ToString(), out iObjectId);
                        if (iObjectId > 0)
                        {
                            if (oSelectedRow != null)
                            {
                                for (int i = 0; i < oSelectedRow.Table.Columns.Count; i++)
                                {
                                    if (oSelectedRow.Table.Columns[i].ColumnName != "IS_MODIFIED" && oSelectedRow.Table.Columns[i].ColumnName != "OBJECT_ID" &&
                                        oSelectedRow.Table.Columns[i].ColumnName != "OBJECT_TYPE" && oSelectedRow.Table.Columns[i].ColumnName != "IS_INHERITED" && oSelectedRow.Table.Columns[i].ColumnName != "LOGIN_NAME")
                                    {
                                        if (iMulty == 1)
                                        {
                                            if (oSelectedRow[i].ToString() == "0" || oSelectedRow[i].ToString() == "1")    // if Read/Write  permissions present then add to update query
                                            {
                                                if (sProperty.Length == 0)
                                                {
                                                    if (oSelectedRow[i].ToString().Length > 0)
                                                        sProperty = QuoteColumnName(oSelectedRow.Table.Columns[i].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[i].ToString()) + ",";
                                                }
                                                else
                                                {
                                                    if (oSelectedRow[i].ToString().Length > 0)
                                                        sProperty = sProperty + QuoteColumnName(oSelectedRow.Table.Columns[i].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[i].ToString()) + ",";
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (sProperty.Length == 0)
                                            {
                                                if (oSelectedRow[i].ToString().Length > 0)
                                                    sProperty = QuoteColumnName(oSelectedRow.Table.Columns[i].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[i].ToString()) + ",";
                                                else
                                                    sProperty = QuoteColumnName(oSelectedRow.Table.Columns[i].ColumnName) + " = 2 ,";
                                            }
                                            else
                                            {
                                                if (oSelectedRow[i].ToString().Length > 0)
                                                    sProperty = sProperty + QuoteColumnName(oSelectedRow.Table.Columns[i].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[i].ToString()) + ",";
                                                else
                                                    sProperty = sProperty + QuoteColumnName(oSelectedRow.Table.Columns[i].ColumnName) + " = 2 ,";
                                            }
                                        }
                                    }
                                }
                                // sProperty is rebuilt from the same selected row for every
                                // sibling, so either every sibling gets a batch or none does.
                                if (sProperty.Length > 0)
                                {
                                    sProperty = sProperty.Substring(0, sProperty.Length - 1);   // Remove the last ',' in query

                                    //If object is not there then create one
                                    sbQuery = new StringBuilder();
                                    // Same statement layout as the single-object case, with the
                                    // sibling's id in place of the original one.
                                    sbQuery.Append("if not exists (select distinct OBJECT_ID from SEC_OBJECT_USER where OBJECT_ID =" + iObjectId +
                                    "and LOGIN_NAME='" + sLoginName + "'and OBJECT_TYPE=" + iObject_Type + ")");
                                    sbQuery.Append("insert into SEC_OBJECT_USER(OBJECT_ID,LOGIN_NAME,OBJECT_TYPE,IS_MODIFIED)VALUES(" + iObjectId + ",'" + sLoginName + "'," + iObject_Type + ",0)");
                                    //Update the security information for the object
                                    sbQuery.Append("update SEC_OBJECT_USER set " + sProperty + ",IS_MODIFIED =" + iObjectId + " where OBJECT_ID =" + iObjectId +
                                    " and LOGIN_NAME ='" + sLoginName + "'and OBJECT_TYPE=" + iObject_Type + " ");
                                }
                            }
                            // Each sibling's batch is a separate entry in oQuery, in the order the
                            // lookup returned the ids.
                            if (sbQuery != null && sbQuery.Length > 0)
                            {
                                oQuery.Add(sbQuery.ToString());
                            }
                        }
                    }
                }
            }
            }
            finally
            {
                // Only drops the builder reference; any exception from GetData or the row access
                // still reaches the caller.
                sbQuery = null;
            }

        }

        //Function to write a column name as a delimited identifier
        private static string QuoteColumnName(string sColumnName)
        {
            // Brackets make the name a delimited identifier, and doubling ']' keeps a closing
            // bracket inside the name; for example a]b becomes [a]]b].
            return "[" + sColumnName.Replace("]", "]]") + "]";
        }

        //Function to write a permission value as a numeric or string literal
        private static string FormatPermissionValue(string sValue)
        {
            // A cell that parses as an integer is written as a bare number; any other text is
            // written as a quoted string.
            int iValue;
            // NumberStyles.Integer allows a sign and surrounding white space, so " +07" is written
            // as 7. The invariant culture keeps parsing and output the same on every server
            // locale.
            if (int.TryParse(sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue))
            {
                return iValue.ToString(CultureInfo.InvariantCulture);
            }
            // Non-numeric text becomes a string literal with doubled quotes; for example R'W
            // becomes 'R''W'.
            return "'" + sValue.Replace("'", "''") + "'";
        }

        //Function to Collect Next or Previous Genealogy Levels
        private void CollectGenealogyLevels(int iInheritance, int iGenoKey, int iObject, ref DataSet rdsLevels, ref CDBManager oDBManager)
        {
            // Replaces rdsLevels with the rows returned by GENEALOGY_LEVELS for the given key. The
            // type is mapped to the code used in GENEALOGY, and the direction is taken from the
            // inheritance mode.
            string[] sSQL = null;
            string sGenoObject = string.Empty;
            int iGenoObject = -1;
            try
            {
                // Whatever DataSet the caller passed in is discarded, even if the later GetData
                // call fails.
                rdsLevels = new DataSet();
                sSQL = new string[1];
                // Maps the security object type to the object code used in GENEALOGY; any other
                // type keeps -1.
                if (iObject == (int)SecurityObjectType.Project)
                {
                    iGenoObject = (int)Objects.Project;
                }
                else if (iObject == (int)SecurityObjectType.ProductStructure)
                {
                    iGenoObject = (int)Objects.ProductStructrue;
                }
                else if (iObject == (int)SecurityObjectType.Documents)
                {
                    iGenoObject = (int)Objects.Document;
                }
                else if (iObject == (int)SecurityObjectType.Task)
                {
                    iGenoObject = (int)Objects.Task;
                }
                else if (iObject == (int)SecurityObjectType.Part)
                {
                    iGenoObject = (int)Objects.Part;
                }
                // In this file the only caller passes To_Child. If iInheritance is neither
                // From_Parent nor To_Child, sSQL[0] stays null and is still passed to GetData.
                if (iInheritance == (int)Security_Inheritance.From_Parent)  // Return only previous level genealogy keys
                {
                    // For a key of 12 this sends " GENEALOGY_LEVELS 'PARENTS', 12, " followed by
                    // the mapped object code, or -1 for an unmapped type.
                    sSQL[0] = " GENEALOGY_LEVELS 'PARENTS', " + iGenoKey + ", " + iGenoObject;
                }
                else if (iInheritance == (int)Security_Inheritance.To_Child)  // Return only child level genealogy keys
                {
                    sSQL[0] = " GENEALOGY_LEVELS 'CHILDREN', " + iGenoKey + ", " + iGenoObject;
                }
                // The result is handed back through the ref parameter, not returned.
                rdsLevels = oDBManager.GetData(sSQL);
            }
            finally
            {
                sSQL = null;
            }
        }

        //Function to retrieve the security defaults to set from Default properties tabs
        private void GetDefaultPropertiesBasedSecurity(DataSet rdsDefaultProperty, ref ArrayList oQuery, ref CDBManager oDBManager)
        {
            // These start at -1, but int.TryParse writes 0 when a cell does not parse. After a
            // failed parse the value is therefore 0, not -1.
            int iApplyTo = -1;
            int iInheritance = -1;
            int iSecurity_Type = -1;
            int iGenoObjectId = -1;
            int iObjectType = -1;
            int iProperty_Index = -1;
            int iIsMulty = -1;
            int iGenoObject = -1;
            string[] sSQL = null;
            DataRow[] oRows = null;
            DataSet rdsGenoKeys = null;
            DataSet rdsLevels = null;

            string sIPAddress = string.Empty;
            StringBuilder sbQuery = null;
            // Starts as an empty table and is replaced by SEC_RIGHTS_DEF_PROP when the dataset has
            // that table.
            DataTable oDtDefProperty = new DataTable();

            try
            {
                string sLoginName = string.Empty;
                string sClientIP = string.Empty;
                
                if (rdsDefaultProperty != null && rdsDefaultProperty.Tables.Contains("SEC_RIGHTS_DEF_PROP"))
                {
                    oDtDefProperty = rdsDefaultProperty.Tables["SEC_RIGHTS_DEF_PROP"];
                }
                // Login name and client IP come from the first LOG_DETAILS row. Once the table has
                // a LOGIN_NAME column, the code assumes at least one row and an IP_ADDRESS column.
                // A DBNull cell is not null, so it yields an empty string.
                if ((rdsDefaultProperty != null && rdsDefaultProperty.Tables.Contains("LOG_DETAILS") && rdsDefaultProperty.Tables["LOG_DETAILS"].Columns.Contains("LOGIN_NAME")))
                {
                    if (rdsDefaultProperty.Tables["LOG_DETAILS"].Rows[0]["LOGIN_NAME"] != null)
                    {
                        sLoginName = rdsDefaultProperty.Tables["LOG_DETAILS"].Rows[0]["LOGIN_NAME"].ToString();
                    }
                    if (rdsDefaultProperty.Tables["LOG_DETAILS"].Rows[0]["IP_ADDRESS"] != null)
                    {
                        sClientIP = rdsDefaultProperty.Tables["LOG_DETAILS"].Rows[0]["IP_ADDRESS"].ToString();
                    }
                }

                // Nothing is added unless SEC_RES_PROPERTY and SEC_RIGHTS_DEF_PROP both have rows.
                if (rdsDefaultProperty != null && rdsDefaultProperty.Tables.Count > 1 && rdsDefaultProperty.Tables["SEC_RES_PROPERTY"].Rows.Count > 0 && rdsDefaultProperty.Tables["SEC_RIGHTS_DEF_PROP"].Rows.Count > 0)
                {
                    // APPLY_TO_SAME_LGS, SEC_TYPE, GENO_OBJECT_ID and OBJECT_TYPE are read once
                    // from the first row and apply to the whole call. SEC_INHERITANCE is read
                    // again for each row in the loop below.
                    int.TryParse(rdsDefaultProperty.Tables["SEC_RES_PROPERTY"].Rows[0]["APPLY_TO_SAME_LGS"].ToString(), out iApplyTo);
                    int.TryParse(rdsDefaultProperty.Tables["SEC_RES_PROPERTY"].Rows[0]["SEC_INHERITANCE"].ToString(), out iInheritance);
                    int.TryParse(rdsDefaultProperty.Tables["SEC_RES_PROPERTY"].Rows[0]["SEC_TYPE"].ToString(), out iSecurity_Type);
                    int.TryParse(rdsDefaultProperty.Tables["SEC_RES_PROPERTY"].Rows[0]["GENO_OBJECT_ID"].ToString(), out iGenoObjectId);
                    int.TryParse(rdsDefaultProperty.Tables["SEC_RES_PROPERTY"].Rows[0]["OBJECT_TYPE"].ToString(), out iObjectType);
                    oDtDefProperty = rdsDefaultProperty.Tables["SEC_RIGHTS_DEF_PROP"]; 
                        // The lookups run once before the loop, so every property row reuses the
                        // same list of keys.
                        sSQL = new string[3];
                        rdsGenoKeys = new DataSet();
                        // 1 means that every genealogy key on the same level as GENO_OBJECT_ID
                        // receives the defaults.
                        if (iApplyTo == 1)  // Apply to same level genealogy
                        {
                            // Same type-to-code mapping as in CollectGenealogyLevels; an unmapped
                            // type leaves -1 in the OBJECT filter.
                            if (iObjectType == (int)SecurityObjectType.Project)
                            {
                                iGenoObject = (int)Objects.Project;
                            }
                            else if (iObjectType == (int)SecurityObjectType.ProductStructure)
                            {
                                iGenoObject = (int)Objects.ProductStructrue;
                            }
                            else if (iObjectType == (int)SecurityObjectType.Documents)
                            {
                                iGenoObject = (int)Objects.Document;
                            }
                            else if (iObjectType == (int)SecurityObjectType.Task)
                            {
                                iGenoObject = (int)Objects.Task;
                            }
                            else if (iObjectType == (int)SecurityObjectType.Part)
                            {
                                iGenoObject = (int)Objects.Part;
                            }
                            // Finds the LEVEL_NUMBER and LEVEL_CODE of the source key for the
                            // mapped object, then returns every GENO_KEY with both values,
                            // including the source key itself.
                            sSQL[0] = " SELECT GY.GENO_KEY FROM GENEALOGY  GY  INNER JOIN  (SELECT LEVEL_NUMBER,LEVEL_CODE,GENO_KEY FROM GENEALOGY WHERE GENO_KEY =" + iGenoObjectId + "AND OBJECT =" + iGenoObject + ")  DS ON DS.LEVEL_NUMBER = GY.LEVEL_NUMBER AND DS.LEVEL_CODE = GY.LEVEL_CODE";
                            //Get default Document Number, Creation, File Generation Property
                            if (iObjectType == (int)SecurityObjectType.Documents)
                            {
                                // For documents a second statement reads the source key's document
                                // settings. The code below reads these from Tables[1], Rows[0].
                                sSQL[1] = " select  DOC_NUM_TMPL_ID ,CAN_CHANGE_NUM_LOGIC, USE_FILE_PROJECT , USE_FILE , CHARACTERS_FILE_PROJECT ,  CHARACTERS_FILE , SELECT_DOCUMENT_TEMPLATE  from DP_LEVEL_DOC  WHERE GENO_KEY = " + iGenoObjectId;
                            }
                            rdsGenoKeys = oDBManager.GetData(sSQL);
                        }
                        // Each SEC_RES_PROPERTY row has GU_NAME, which is parsed as the GENO_KEY
                        // to look up in SEC_RIGHTS_DEF_PROP, and its own multi and inheritance
                        // flags.
                        for (int iRows = 0; iRows < rdsDefaultProperty.Tables["SEC_RES_PROPERTY"].Rows.Count; iRows++)
                        {
                            int.TryParse(rdsDefaultProperty.Tables["SEC_RES_PROPERTY"].Rows[iRows]["GU_NAME"].ToString(), out iProperty_Index);
                            int.TryParse(rdsDefaultProperty.Tables["SEC_RES_PROPERTY"].Rows[iRows]["IS_MULTY"].ToString(), out iIsMulty);
                            int.TryParse(rdsDefaultProperty.Tables["SEC_RES_PROPERTY"].Rows[iRows]["SEC_INHERITANCE"].ToString(), out iInheritance);
                            oRows = null;
                            // The filter is built as text, for example "GENO_KEY =5". A GU_NAME
                            // that does not parse gives "GENO_KEY =0". Only the first matching row
                            // is used.
                            oRows = rdsDefaultProperty.Tables["SEC_RIGHTS_DEF_PROP"].Select("GENO_KEY =" + iProperty_Index);
                            if (oRows != null && oRows.Length > 0)
                            {
                                if (iApplyTo == 1)    // Apply to same level genealogy
                                {
                                  if (rdsGenoKeys != null && rdsGenoKeys.Tables.Count > 0 && rdsGenoKeys.Tables[0].Rows.Count > 0)
                                  {
                                    for (int iRow = 0; iRow < rdsGenoKeys.Tables[0].Rows.Count; iRow++)
                                    {
                                        // For To_Child the levels are reloaded for each same-level
                                        // key. For other modes rdsLevels keeps the value from an
                                        // earlier iteration, or null if none was loaded.
                                        if (iInheritance == (int)Security_Inheritance.To_Child)
                                        {
                                            CollectGenealogyLevels(iInheritance, System.Convert.ToInt32(rdsGenoKeys.Tables[0].Rows[iRow]["GENO_KEY"].ToString()), iObjectType, ref rdsLevels, ref oDBManager);
                                        }
                                        // The same-level key is passed as the object id and the
                                        // property index as the genealogy key.
                                        // CreateQueryForDefaultProperties does not pass on that
                                        // key, the security type or the multi flag.
                                        CreateQueryForDefaultProperties(System.Convert.ToInt32(rdsGenoKeys.Tables[0].Rows[iRow]["GENO_KEY"].ToString()), iSecurity_Type, iObjectType, iProperty_Index,
                                                                        iInheritance, iIsMulty, oRows[0], rdsLevels, ref oQuery, ref oDBManager, sClientIP, sLoginName, oDtDefProperty);
                                        // For documents, the source key's DP_LEVEL_DOC settings
                                        // are copied onto each same-level key. This statement is
                                        // added after that key's permission statements.
                                        if (iObjectType == (int)SecurityObjectType.Documents && rdsGenoKeys.Tables.Count > 1 && rdsGenoKeys.Tables[1].Rows.Count > 0)
                                        {
                                            sbQuery = null;
                                            sbQuery = new StringBuilder();
                                            sbQuery.Append(" update  DP_LEVEL_DOC set ");
                                            // Each numeric column is written through
                                            // Convert.ToInt32, so text that is not an integer
                                            // throws a FormatException. An empty cell is written
                                            // as 0; for example an empty DOC_NUM_TMPL_ID gives "
                                            // DOC_NUM_TMPL_ID = 0, ".
                                            if (rdsGenoKeys.Tables[1].Rows[0]["DOC_NUM_TMPL_ID"].ToString().Length > 0)
                                            {
                                                sbQuery.Append(" DOC_NUM_TMPL_ID =" + System.Convert.ToInt32(rdsGenoKeys.Tables[1].Rows[0]["DOC_NUM_TMPL_ID"].ToString()) + ", ");
                                            }
                                            else
                                            {
                                                sbQuery.Append(" DOC_NUM_TMPL_ID = 0, ");
                                            }
                                            if (rdsGenoKeys.Tables[1].Rows[0]["USE_FILE_PROJECT"].ToString().Length > 0)
                                            {
                                                sbQuery.Append(" USE_FILE_PROJECT =" + System.Convert.ToInt32(rdsGenoKeys.Tables[1].Rows[0]["USE_FILE_PROJECT"].ToString()) + ", ");
                                            }
                                            else
                                            {
                                                sbQuery.Append(" USE_FILE_PROJECT = 0, ");
                                            }
                                            if (rdsGenoKeys.Tables[1].Rows[0]["USE_FILE"].ToString().Length > 0)
                                            {
                                                sbQuery.Append(" USE_FILE = " + System.Convert.ToInt32(rdsGenoKeys.Tables[1].Rows[0]["USE_FILE"].ToString()) + ", ");
                                            }
                                            else
                                            {
                                                sbQuery.Append(" USE_FILE = 0, ");
                                            }
                                            if (rdsGenoKeys.Tables[1].Rows[0]["CHARACTERS_FILE_PROJECT"].ToString().Length > 0)
                                            {
                                                // The text columns are passed through CompileSQL and
                                                // placed inside single quotes. An empty cell is
                                                // written as ''.
                                                sbQuery.Append(" CHARACTERS_FILE_PROJECT = '" + CompileSQL(rdsGenoKeys.Tables[1].Rows[0]["CHARACTERS_FILE_PROJECT"].ToString()) + "', ");
                                            }
                                            else
                                            {
                                                sbQuery.Append(" CHARACTERS_FILE_PROJECT = '', ");
                                            }
                                            if (rdsGenoKeys.Tables[1].Rows[0]["CHARACTERS_FILE"].ToString().Length > 0)
                                            {
                                                sbQuery.Append(" CHARACTERS_FILE = '" + CompileSQL(rdsGenoKeys.Tables[1].Rows[0]["CHARACTERS_FILE"].ToString())  + "', ");
                                            }
                                            else
                                            {
                                                sbQuery.Append(" CHARACTERS_FILE = '', ");
                                            }
                                            if (rdsGenoKeys.Tables[1].Rows[0]["SELECT_DOCUMENT_TEMPLATE"].ToString().Length > 0)
                                            {
                                                sbQuery.Append(" SELECT_DOCUMENT_TEMPLATE = " + System.Convert.ToInt32(rdsGenoKeys.Tables[1].Rows[0]["SELECT_DOCUMENT_TEMPLATE"].ToString()) + ", ");
                                            }
                                            else
                                            {
                                                sbQuery.Append(" SELECT_DOCUMENT_TEMPLATE = 0, ");
                                            }
                                            // This is the last assignment, so it has no trailing
                                            // comma, and the WHERE clause follows directly.
                                            if (rdsGenoKeys.Tables[1].Rows[0]["CAN_CHANGE_NUM_LOGIC"].ToString().Length > 0)
                                            {
                                                sbQuery.Append(" CAN_CHANGE_NUM_LOGIC= " + System.Convert.ToInt32(rdsGenoKeys.Tables[1].Rows[0]["CAN_CHANGE_NUM_LOGIC"].ToString()) + " ");
                                            }
                                            else
                                            {
                                                sbQuery.Append(" CAN_CHANGE_NUM_LOGIC= 0 ");
                                            }
                                            // Updates the row for the same-level key and also
                                            // every row whose is_modified equals that key.
                                            sbQuery.Append(" WHERE GENO_KEY = " + System.Convert.ToInt32(rdsGenoKeys.Tables[0].Rows[iRow]["GENO_KEY"].ToString()) + " OR is_modified=" + System.Convert.ToInt32(rdsGenoKeys.Tables[0].Rows[iRow]["GENO_KEY"].ToString()) + " ");
                                            if (sbQuery.Length > 0)
                                            {
                                                oQuery.Add(sbQuery.ToString());
                                            }
                                        }
                                    }
                                  }
                                }
                                else
                                {
                                    // Without same-level application, the property row's own key
                                    // is used both to load the levels and as the object id.
                                    if (iInheritance == (int)Security_Inheritance.To_Child)
                                    {
                                        CollectGenealogyLevels(iInheritance, iProperty_Index, iObjectType, ref rdsLevels, ref oDBManager);
                                    }
                                    // Here GENO_OBJECT_ID goes into the genealogy-key slot, which
                                    // the type builders do not receive.
                                    CreateQueryForDefaultProperties(iProperty_Index, iSecurity_Type, iObjectType, iGenoObjectId,
                                                                    iInheritance, iIsMulty, oRows[0], rdsLevels, ref oQuery, ref oDBManager, sClientIP, sLoginName, oDtDefProperty);
                                }
                            }
                        }
                }
            }
            finally
            {
                // Only clears references. oQuery keeps every statement added before an exception.
                oRows = null;
                rdsGenoKeys = null;
                rdsLevels = null;
                sbQuery = null;
            }
        }

        //Function to create the permission queries for the default properties of an object type
        private void CreateQueryForDefaultProperties(int iObjectID, int iObject, int iObject_Type, int iGenoKey, int iInheritance, int iMulty, DataRow oSelectedRow, DataSet rdsLevels,
                                                     ref ArrayList oQuery, ref CDBManager oDBManager, string sIPAddress, string sLoginName, DataTable oDtDefProperty)
        {
            // Only the Documents builder also gets the client IP, the login name and the defaults
            // table. An object type not listed here adds nothing. iObject, iGenoKey and iMulty are
            // accepted but not passed on.
            if (iObject_Type == (int)SecurityObjectType.Project)
            {
                CreateQueryforProject(iObjectID, iObject_Type, iInheritance, oSelectedRow, rdsLevels, ref oQuery, ref oDBManager);
            }
            else if (iObject_Type == (int)SecurityObjectType.ProductStructure)
            {
                CreateQueryforBOM(iObjectID, iObject_Type, iInheritance, oSelectedRow, rdsLevels, ref oQuery, ref oDBManager);
            }
            else if (iObject_Type == (int)SecurityObjectType.Documents)
            {
                CreateQueryforDocument(iObjectID, iObject_Type, iInheritance, oSelectedRow, rdsLevels, ref oQuery, ref oDBManager, sIPAddress, sLoginName, oDtDefProperty);
            }
            else if (iObject_Type == (int)SecurityObjectType.Task)
            {
                CreateQueryforTask(iObjectID, iObject_Type, iInheritance, oSelectedRow, rdsLevels, ref oQuery, ref oDBManager);
            }
            else if (iObject_Type == (int)SecurityObjectType.Part)
            {
                CreateQueryforPart(iObjectID, iObject_Type, iInheritance, oSelectedRow, rdsLevels, ref oQuery, ref oDBManager);
            }
        }
    }
}
