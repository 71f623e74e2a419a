/*
 * Builds T-SQL batch strings that write per-user and per-group permission rows, and appends each
 * batch to the caller's oQuery list. Nothing here runs those writes; oDBManager.GetData is used
 * only for lookup SELECTs. GetUserBasedSecurity reads the SEC_RES_PROPERTY and SEC_RIGHTS_DEF_PROP
 * tables, decides which genealogy keys to target, can gather descendant levels through
 * CollectGenealogyLevels, and passes each login's first rights row to CreateQueryForUser or
 * CreateQueryForUserforObject. CreateQueryForUser writes SEC_GENEALOGY_USER rows, and
 * CreateQueryForUserGroupforObject writes SEC_OBJECT_USER_GRP rows. Each batch is an
 * insert-if-missing followed by an update, and the update stamps IS_MODIFIED with a key, so later
 * updates can find the rows a key propagated to.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using WrenchSrvShared;

namespace WrenchBizLogic
{
    public partial class CSecurity
    {
        /// <summary>
        /// Appends SEC_OBJECT_USER_GRP batches for one group to oQuery. It covers either the single
        /// object iObjectId or, when iApplyTo_CurrentGenoObjects is 1, every document that shares
        /// that document's GENO_KEY. Permission values come from the non-key columns of
        /// oSelectedRow. iObject, iInheritance and rdsLevels are accepted but not read here. When
        /// no statements can be built, nothing is added.
        /// </summary>
        private void CreateQueryForUserGroupforObject(int iGroupCode, int iObject, int iObject_Type, int iObjectId,
                                                      int iInheritance, int iMulty, int iApplyTo_CurrentGenoObjects,
                                                      DataRow oSelectedRow, DataSet rdsLevels, ref ArrayList oQuery,
                                                      ref CDBManager oDBManager)
        {
            StringBuilder esbuilder = null;
            string esValues = string.Empty;
            string esInvalidValues = string.Empty;
            string esSelectQuery = string.Empty;
            try
            {
                // Only 0 and 1 are handled. Any other value builds no statements.
                if (iApplyTo_CurrentGenoObjects == 0)
                {
                    // Object ids of zero or below produce no batch.
                    if (iObjectId > 0)
                    {
                        if (oSelectedRow != null)
                        {
                            for (int iCounter = 0; iCounter < oSelectedRow.Table.Columns.Count; iCounter++)
                            {
                                // These four columns are key or bookkeeping columns. The insert
                                // and the update set them explicitly, so they must not also appear
                                // in the generated SET list.
                                if (oSelectedRow.Table.Columns[iCounter].ColumnName != "IS_MODIFIED" && oSelectedRow.Table.Columns[iCounter].ColumnName != "IS_INHERITED" &&
                                    oSelectedRow.Table.Columns[iCounter].ColumnName != "OBJECT_ID" && oSelectedRow.Table.Columns[iCounter].ColumnName != "OBJECT_TYPE")
                                {
                                    // In multi mode only explicit 0 or 1 values are written, and
                                    // empty or other values leave the stored column untouched.
                                    // Otherwise an empty value, which includes DBNull because its
                                    // ToString is empty, is written as 2.
                                    if (iMulty == 1)
                                    {
                                        // Both accepted strings are non-empty, so the Length check
                                        // inside this branch always passes.
                                        if (oSelectedRow[iCounter].ToString() == "0" || oSelectedRow[iCounter].ToString() == "1")
                                        {
                                            if (esValues.Length == 0)
                                            {
                                                if (oSelectedRow[iCounter].ToString().Length > 0)
                                                    esValues = QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                            }
                                            else
                                            {
                                                if (oSelectedRow[iCounter].ToString().Length > 0)
                                                    esValues = esValues + QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Example with iMulty 0: a column A holding 1 and a column
                                        // B that is empty give A's formatted assignment followed
                                        // by B's quoted name with " = 2 ,".
                                        if (esValues.Length == 0)
                                        {
                                            if (oSelectedRow[iCounter].ToString().Length > 0)
                                                esValues = QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                            else
                                                esValues = QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = 2 ,";

                                        }
                                        else
                                        {
                                            if (oSelectedRow[iCounter].ToString().Length > 0)
                                                esValues = esValues + QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                            else
                                                esValues = esValues + QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = 2 ,";

                                        }
                                    }
                                }
                            }


                            // Each assignment ends with a comma, so dropping the last character
                            // leaves a valid SET list. When every column was filtered out,
                            // esValues stays empty and no batch is built.
                            if (esValues.Length > 0)
                            {
                                esValues = esValues.Substring(0, esValues.Length - 1);
                                esbuilder = new StringBuilder();
                                // The insert runs only when no row exists for this object, group
                                // and type. The update that follows then fills in the permission
                                // columns either way, so one batch serves both new and existing
                                // rows.
                                esbuilder.Append("if not exists (select distinct OBJECT_ID from SEC_OBJECT_USER_GRP where OBJECT_ID =" + iObjectId + "and user_group_id=" + iGroupCode + "and OBJECT_TYPE=" + iObject_Type + ")");
                                esbuilder.Append("insert into SEC_OBJECT_USER_GRP(OBJECT_ID,user_group_id,object_type,is_modified)VALUES(" + iObjectId + "," + iGroupCode + "," + iObject_Type + ",0)");
                                // is_modified is set to the object's own id here, not to the 0
                                // that the insert uses.
                                esbuilder.Append("update SEC_OBJECT_USER_GRP set " + esValues + ",is_modified =" + iObjectId + " where OBJECT_ID =" + iObjectId + " and USER_GROUP_ID =" + iGroupCode + "and OBJECT_TYPE=" + iObject_Type + " ");
                            }
                        }
                        // esbuilder stays null when oSelectedRow is null or no column qualified,
                        // and then nothing is queued.
                        if (esbuilder != null && esbuilder.Length > 0)
                        {
                            oQuery.Add(esbuilder.ToString());
                        }
                    }
                }
                else if (iApplyTo_CurrentGenoObjects == 1)
                {
                    DataSet rds = null;
                    // Only the Documents type is expanded. For other types rds stays null and this
                    // branch adds no statements.
                    if (iObject_Type == (int)SecurityObjectType.Documents)
                    {
                        string[] sQueryarray = new string[1];
                        rds = new DataSet();
                        // Finds every document whose GENO_KEY matches the key of the given
                        // document, which includes that document itself.
                        sQueryarray[0] = "SELECT IDOC_ID FROM DOC_INFO WHERE GENO_KEY = (SELECT TOP 1 GENO_KEY FROM DOC_INFO WHERE IDOC_ID = " + iObjectId + ")";
                        rds = oDBManager.GetData(sQueryarray);
                    }
                    if (rds != null && rds.Tables.Count > 0 && rds.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < rds.Tables[0].Rows.Count; i++)
                        {
                            // The SET list is rebuilt for each document. Without this reset, the
                            // assignments from earlier documents would pile up in one statement.
                            esValues = string.Empty;
                            iObjectId = -1;
                            // A value that does not parse leaves iObjectId at 0, and the check
                            // below then skips that row.
                            int.TryParse(rds.Tables[0].Rows[i]["IDOC_ID"].ToString(), out iObjectId);
                            if (iObjectId > 0)
                            {
                                if (oSelectedRow != null)
                                {
                                    // Same column filtering and value rules as the single-object
                                    // path, applied to each matched document id.
                                    for (int iCounter = 0; iCounter < oSelectedRow.Table.Columns.Count; iCounter++)
                                    {
                                        if (oSelectedRow.Table.Columns[iCounter].ColumnName != "IS_MODIFIED" && oSelectedRow.Table.Columns[iCounter].ColumnName != "IS_INHERITED" &&
                                            oSelectedRow.Table.Columns[iCounter].ColumnName != "OBJECT_ID" && oSelectedRow.Table.Columns[iCounter].ColumnName != "OBJECT_TYPE")
                                        {
                                            if (iMulty == 1)
                                            {
                                                if (oSelectedRow[iCounter].ToString() == "0" || oSelectedRow[iCounter].ToString() == "1")
                                                {
                                                    if (esValues.Length == 0)
                                                    {
                                                        if (oSelectedRow[iCounter].ToString().Length > 0)
                                                            esValues = QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                                    }
                                                    else
                                                    {
                                                        if (oSelectedRow[iCounter].ToString().Length > 0)
                                                            esValues = esValues + QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (esValues.Length == 0)
                                                {
                                                    if (oSelectedRow[iCounter].ToString().Length > 0)
                                                        esValues = QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                                    else
                                                        esValues = QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = 2 ,";
                                                }
                                                else
                                                {
                                                    if (oSelectedRow[iCounter].ToString().Length > 0)
                                                        esValues = esValues + QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                                    else
                                                        esValues = esValues + QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = 2 ,";

                                                }
                                            }
                                        }
                                    }


                                    if (esValues.Length > 0)
                                    {
                                        // Trims the trailing comma exactly as the single-object
                                        // path does before the batch is built.
                                        esValues = esValues.Substring(0, esValues.Length - 1);
                                        esbuilder = new StringBuilder();
                                        // The batch targets the document id of the current row, so
                                        // each matched document gets its own insert-if-missing and
                                        // update pair.
                                        esbuilder.Append("if not exists (select distinct OBJECT_ID from SEC_OBJECT_USER_GRP where OBJECT_ID =" + iObjectId + "and user_group_id=" + iGroupCode + "and OBJECT_TYPE=" + iObject_Type + ")");
                                        esbuilder.Append("insert into SEC_OBJECT_USER_GRP(OBJECT_ID,user_group_id,object_type,is_modified)VALUES(" + iObjectId + "," + iGroupCode + "," + iObject_Type + ",0)");
                                        esbuilder.Append("update SEC_OBJECT_USER_GRP set " + esValues + ",is_modified =" + iObjectId + " where OBJECT_ID =" + iObjectId + " and USER_GROUP_ID =" + iGroupCode + "and OBJECT_TYPE=" + iObject_Type + " ");
                                    }
                                }
                                if (esbuilder != null && esbuilder.Length > 0)
                                {
                                    oQuery.Add(esbuilder.ToString());
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Only the local builder reference is cleared. Statements already queued in oQuery
                // are unaffected.
                esbuilder = null;
            }
        }

        /// <summary>
        /// Turns a user security dataset into SEC_GENEALOGY_USER or object-level statements in
        /// oQuery. Both the SEC_RES_PROPERTY and SEC_RIGHTS_DEF_PROP tables must exist by name,
        /// since they are indexed directly, and each must have rows or nothing is done.
        /// </summary>
        private void GetUserBasedSecurity(DataSet rdsUserSecurity, ref ArrayList oQuery, ref CDBManager oDBManager)
        {
            int iObject_Type = 0;
            int iSecurity_Type = 0;
            int iSecurityForCGO = 0;
            int iInheritenceType = 0;
            int iGenoObjectId = 0;
            int iApplyToAllCGO = 0;
            string sLoginName = string.Empty;
            int iMulty = 0;
            DataRow[] drcheck = null;
            string[] strQ = null;
            string strTemp = string.Empty;
            DataSet dsTemp = null;
            DataSet dsLevels = null;
            int iGenoObject = -1;
            try
            {
                if (rdsUserSecurity != null && rdsUserSecurity.Tables.Count > 0 && rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows.Count > 0 &&
                    rdsUserSecurity.Tables["SEC_RIGHTS_DEF_PROP"].Rows.Count > 0)
                {
                    // The scope settings, meaning same-level application, security type, target
                    // key and object type, are read from the first row only. They apply to every
                    // login in the loop.
                    int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["APPLY_TO_SAME_LGS"].ToString(), out iSecurityForCGO);
                    int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["SEC_INHERITANCE"].ToString(), out iInheritenceType);
                    int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["SEC_TYPE"].ToString(), out iSecurity_Type);
                    int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["GENO_OBJECT_ID"].ToString(), out iGenoObjectId);
                    int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["OBJECT_TYPE"].ToString(), out iObject_Type);
                    strQ = new string[3];
                    dsTemp = new DataSet();
                    // When APPLY_TO_SAME_LGS is 1, the target set becomes every genealogy key
                    // sitting at the same level as GENO_OBJECT_ID.
                    if (iSecurityForCGO == 1)
                    {
                        // Maps the security object type to the matching genealogy object code. An
                        // unmapped type leaves iGenoObject at -1.
                        if (iObject_Type == (int)SecurityObjectType.Project)
                            iGenoObject = (int)Objects.Project;
                        else if (iObject_Type == (int)SecurityObjectType.ProductStructure)
                            iGenoObject = (int)Objects.ProductStructrue;
                        else if (iObject_Type == (int)SecurityObjectType.Documents)
                            iGenoObject = (int)Objects.Document;
                        else if (iObject_Type == (int)SecurityObjectType.Task)
                            iGenoObject = (int)Objects.Task;
                        else if (iObject_Type == (int)SecurityObjectType.Part)
                            iGenoObject = (int)Objects.Part;
                        // The self-join returns every GENEALOGY row with the same LEVEL_NUMBER and
                        // LEVEL_CODE as the given key and object. The given key is among them.
                        strQ[0] = " SELECT GY.GENO_KEY FROM GENEALOGY  GY  INNER JOIN  (SELECT LEVEL_NUMBER,LEVEL_CODE,GENO_KEY FROM GENEALOGY WHERE GENO_KEY =" + iGenoObjectId + "AND OBJECT =" + iGenoObject + ")  DS ON DS.LEVEL_NUMBER = GY.LEVEL_NUMBER AND DS.LEVEL_CODE = GY.LEVEL_CODE";
                        dsTemp = oDBManager.GetData(strQ);
                    }

                    // Each SEC_RES_PROPERTY row stands for one login or group name, and each is
                    // matched against the rights rows separately.
                    for (int i = 0; i < rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows.Count; i++)
                    {
                        sLoginName = rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[i]["GU_NAME"].ToString();
                        int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[i]["IS_MULTY"].ToString(), out iMulty);
                        // IS_MULTY and SEC_INHERITANCE are re-read per row. This overrides the
                        // inheritance value taken from row 0 above.
                        int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[i]["SEC_INHERITANCE"].ToString(), out iInheritenceType);
                        drcheck = null;
                        // The login name goes through CTools.CompileSQL before being placed inside
                        // the quoted filter expression.
                        drcheck = rdsUserSecurity.Tables["SEC_RIGHTS_DEF_PROP"].Select("LOGIN_NAME='" + CTools.CompileSQL(sLoginName) + "'");
                        if (drcheck != null && drcheck.Length > 0)
                        {
                            // Logins with no matching rights row are skipped entirely.
                            if (iSecurityForCGO == 1)
                            {
                                if (dsTemp != null && dsTemp.Tables.Count > 0 && dsTemp.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow drObject in dsTemp.Tables[0].Rows)
                                    {
                                        // Descendant levels are gathered only for To_Child
                                        // inheritance. dsLevels lives outside the loop and is
                                        // replaced only on this path, so other paths pass along
                                        // whatever it last held.
                                        if (iInheritenceType == (int)Security_Inheritance.To_Child)//inheritance for future rows
                                        {
                                            CollectGenealogyLevels(iInheritenceType, Convert.ToInt32(drObject["GENO_KEY"].ToString()), iObject_Type, ref dsLevels, ref oDBManager);
                                        }
                                        // Only the first matching rights row is used, even when
                                        // several rows share the login name.
                                        CreateQueryForUser(sLoginName, iSecurity_Type, iObject_Type, Convert.ToInt32(drObject["GENO_KEY"].ToString()), iInheritenceType, iMulty, drcheck[0], dsLevels, ref oQuery, ref oDBManager);
                                    }
                                }
                            }
                            else
                            {
                                // Geno_Key security targets the single genealogy key
                                // GENO_OBJECT_ID rather than the same-level set.
                                if (iSecurity_Type == (int)CSecurity.Security_Type.Geno_Key)//genealogy
                                {
                                    if (iInheritenceType == (int)Security_Inheritance.To_Child)//inheritance for future rows
                                    {
                                        CollectGenealogyLevels(iInheritenceType, iGenoObjectId, iObject_Type, ref dsLevels, ref oDBManager);
                                    }
                                    CreateQueryForUser(sLoginName, iSecurity_Type, iObject_Type, iGenoObjectId, iInheritenceType, iMulty, drcheck[0], dsLevels, ref oQuery, ref oDBManager);
                                }
                                // Object security is checked on its own, not as an else of the
                                // Geno_Key case. APPLY_TO_ALL_CGO is again read from row 0.
                                if (iSecurity_Type == (int)CSecurity.Security_Type.Object)//specimen,Documents,Record
                                {
                                    int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["APPLY_TO_ALL_CGO"].ToString(), out iApplyToAllCGO);
                                    CreateQueryForUserforObject(sLoginName, iSecurity_Type, iObject_Type, iGenoObjectId, iInheritenceType, iMulty, iApplyToAllCGO, drcheck[0], dsLevels, ref oQuery, ref oDBManager);
                                }
                            }
                        }
                    }

                }
            }
            finally
            {
                // Clears the local references only. The statements already added to oQuery remain.
                dsTemp = null;
                dsLevels = null;
                strQ = null;
            }
        }

        /// <summary>
        /// Appends one SEC_GENEALOGY_USER batch for sLoginName to oQuery, shaped by the inheritance
        /// mode. From_Parent copies the parent key's rights, To_Child writes oSelectedRow's rights
        /// to every key in rdsLevels, and None writes them to iGenoKey. iObject is accepted but not
        /// read here.
        /// </summary>
        private void CreateQueryForUser(string sLoginName, int iObject, int iObject_Type, int iGenoKey, int iInheritance, int iMulty, DataRow oSelectedRow, DataSet rdsLevels, ref ArrayList oQuery, ref CDBManager oDBManager)
        {
            StringBuilder oStrBuilder = null;
            string sUpdate = string.Empty;
            string[] strQuery = null;
            DataSet rdsTemp = null;
            string strData = string.Empty;
            string _value = string.Empty;
            bool bPickParentValue = false;
            try
            {
                // bPickParentValue is set to true before the lookup. It is reset only once a
                // parent-based batch is actually built, so a missing parent row or empty column
                // list falls through to the direct-write block below.
                if (iInheritance == (int)Security_Inheritance.From_Parent)
                {
                    bPickParentValue = true;
                    // Looks up this login's existing rights row on the parent of iGenoKey, found
                    // through GENEALOGY.parent_geno_key, for the same object type.
                    strQuery = new string[1] { " select * from SEC_GENEALOGY_USER  where  geno_key in(SELECT parent_geno_key  FROM   GENEALOGY WHERE  GENO_KEY =" + iGenoKey + ") and LOGIN_NAME ='" + CTools.CompileSQL(sLoginName) + "' AND OBJECT_TYPE=" + iObject_Type + "" };
                    rdsTemp = oDBManager.GetData(strQuery);
                    if (rdsTemp != null && rdsTemp.Tables.Count > 0 && rdsTemp.Tables[0].Rows.Count > 0)
                    {
                        // CreateColumnsforUserorGroup fills sUpdate through its ref parameter,
                        // here from the parent's row with bPickParentValue set.
                        CreateColumnsforUserorGroup(rdsTemp.Tables[0].Rows[0], iMulty, iInheritance, bPickParentValue, ref sUpdate);
                        if (sUpdate.Length > 0)
                        {
                            // Drops the final character of the SET list, matching the trailing
                            // separator the builder leaves.
                            sUpdate = sUpdate.Substring(0, sUpdate.Length - 1);
                            oStrBuilder = new StringBuilder();
                            oStrBuilder.Append("if not exists (select distinct geno_key from SEC_GENEALOGY_USER where geno_key =" + iGenoKey + "and LOGIN_NAME='" + CTools.CompileSQL(sLoginName) + "' and OBJECT_TYPE=" + iObject_Type + ")");
                            oStrBuilder.Append("insert into SEC_GENEALOGY_USER(GENO_KEY,LOGIN_NAME,OBJECT_TYPE,IS_MODIFIED)values(" + iGenoKey + ",'" + CTools.CompileSQL(sLoginName) + "'," + iObject_Type + ",0)");
                            // IS_MODIFIED is copied from the parent row's own stamp. Because SQL
                            // binds AND before OR, the update hits the exact key/login/type row
                            // plus every row for this login and type whose is_modified already
                            // equals iGenoKey.
                            oStrBuilder.Append("update SEC_GENEALOGY_USER set " + sUpdate + ",IS_MODIFIED =" + Convert.ToInt32(rdsTemp.Tables[0].Rows[0]["IS_MODIFIED"].ToString()) + " where GENO_KEY =" + iGenoKey + " and LOGIN_NAME ='" + CTools.CompileSQL(sLoginName) + "' ");
                            oStrBuilder.Append("and OBJECT_TYPE =" + iObject_Type + " ");
                            oStrBuilder.Append("or (geno_key in(SELECT  geno_key ");
                            oStrBuilder.Append("FROM  SEC_GENEALOGY_USER ");
                            oStrBuilder.Append("WHERE  is_modified = " + iGenoKey + " ");
                            oStrBuilder.Append("AND login_name = '" + CTools.CompileSQL(sLoginName) + "' AND object_type = " + iObject_Type + ") and login_name ='" + CTools.CompileSQL(sLoginName) + "'and object_type =" + iObject_Type + ")");
                            // Marks the parent-based batch as done so the direct-write block at
                            // the end is skipped.
                            bPickParentValue = false;
                        }
                    }
                }
                else if (iInheritance == (int)Security_Inheritance.To_Child)
                {
                    // With no selected rights row, To_Child builds nothing and no statement is
                    // queued.
                    if (oSelectedRow != null)
                    {
                        CreateColumnsforUserorGroup(oSelectedRow, iMulty, iInheritance, bPickParentValue, ref sUpdate);
                        if (sUpdate.Length > 0)
                        {
                            sUpdate = sUpdate.Substring(0, sUpdate.Length - 1);
                            oStrBuilder = new StringBuilder();
                            // When no levels were collected, the builder stays empty, and the
                            // final length check keeps it out of oQuery.
                            if (rdsLevels != null && rdsLevels.Tables.Count > 0 && rdsLevels.Tables[0].Rows.Count > 0)
                            {
                                for (int i = 0; i < rdsLevels.Tables[0].Rows.Count; i++)
                                {
                                    if (strData.Length > 0)
                                        strData = rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString();
                                    else
                                        strData = strData + "," + rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString();

                                    // Each collected GENO_KEY gets its own insert-if-missing and
                                    // update pair, all within one batch string.
                                    oStrBuilder.Append("if not exists (select distinct GENO_KEY from SEC_GENEALOGY_USER where GENO_KEY =" + rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString() + "and LOGIN_NAME='" + CTools.CompileSQL(sLoginName) + "'and OBJECT_TYPE=" + iObject_Type + ")");
                                    oStrBuilder.Append("insert into SEC_GENEALOGY_USER(GENO_KEY,LOGIN_NAME,OBJECT_TYPE,IS_MODIFIED)values(" + rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString() + ",'" + CTools.CompileSQL(sLoginName) + "'," + iObject_Type + ",0)");
                                    // Descendants are stamped with iGenoKey. The None-mode update
                                    // uses this stamp to find and update them again later.
                                    oStrBuilder.Append("update SEC_GENEALOGY_USER set " + sUpdate + ",IS_MODIFIED =" + iGenoKey + " where GENO_KEY =" + rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString() + " and LOGIN_NAME ='" + CTools.CompileSQL(sLoginName) + "' ");
                                    oStrBuilder.Append("and OBJECT_TYPE =" + iObject_Type + " ");
                                }
                            }
                        }
                    }
                }
                // Runs for None inheritance and also as the From_Parent fallback when no
                // parent-based batch was produced. In that case bPickParentValue is still true
                // when passed on.
                if (iInheritance == (int)Security_Inheritance.None || bPickParentValue == true)
                {
                    if (oSelectedRow != null)
                    {
                        CreateColumnsforUserorGroup(oSelectedRow, iMulty, iInheritance, bPickParentValue, ref sUpdate);
                        if (sUpdate.Length > 0)
                        {
                            sUpdate = sUpdate.Substring(0, sUpdate.Length - 1);
                            oStrBuilder = new StringBuilder();
                            oStrBuilder.Append("if not exists (select distinct geno_key from SEC_GENEALOGY_USER where geno_key =" + iGenoKey + "and login_name='" + CTools.CompileSQL(sLoginName) + "'and object_type=" + iObject_Type + ")");
                            oStrBuilder.Append("insert into SEC_GENEALOGY_USER(geno_key,login_name,object_type,is_modified)values(" + iGenoKey + ",'" + CTools.CompileSQL(sLoginName) + "'," + iObject_Type + ",0)");
                            // Updates iGenoKey's own row plus every row for this login and type
                            // already stamped with iGenoKey, for example children written earlier
                            // by a To_Child pass from the same key.
                            oStrBuilder.Append("update SEC_GENEALOGY_USER set " + sUpdate + ",is_modified =" + iGenoKey + " where geno_key =" + iGenoKey + " and login_name ='" + CTools.CompileSQL(sLoginName) + "'and object_type =" + iObject_Type + " ");
                            oStrBuilder.Append("or (geno_key in(SELECT  geno_key ");
                            oStrBuilder.Append("FROM  SEC_GENEALOGY_USER ");
                            oStrBuilder.Append("WHERE  is_modified = " + iGenoKey + " ");
                            oStrBuilder.Append("AND login_name = '" + CTools.CompileSQL(sLoginName) + "' AND object_type = " + iObject_Type + ") and login_name ='" + CTools.CompileSQL(sLoginName) + "'and object_type =" + iObject_Type + ")");
                        }
                    }
                }
                // At most one batch string is queued per call. The later block overwrites
                // oStrBuilder only when the earlier one was not built.
                if (oStrBuilder != null && oStrBuilder.Length > 0)
                {
                    oQuery.Add(oStrBuilder.ToString());
                }
            }
            finally
            {
                oStrBuilder = null;
                strQuery = null;
            }
        }
    }
}
