/*
 * Builds one batch of SQL text that pushes document-level settings along the genealogy tree and
 * appends it to the caller's query list, where the batch's own statements run in written order.
 * The inheritance mode picks the flow: From_Parent copies the parent's DP_LEVEL_DOC row and child
 * tables onto the object, To_Child copies the selected row's values onto every row in rdsLevels,
 * and None writes the selected row onto the object and the rows already marked with it.
 * From_Parent falls through to the None flow when no usable parent row is found. The only reads
 * run here are the parent lookup, the marked-row lookup and the GetGenealogyProperties/LogCreation
 * calls made before each update.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using WrenchSrvShared;

namespace WrenchBizLogic
{
    public partial class CSecurity
    {
        /// <summary>
        /// Nothing is returned; the result is at most one string added to oQuery, which is where a
        /// caller finds the batch. oSelectedRow holds the values to push (To_Child and None ignore
        /// a null row), rdsLevels lists target GENO_KEYs for To_Child only, and oDtDefProperty
        /// seeds the previous-state table given to LogCreation. There is no catch block, so a
        /// failure anywhere leaves oQuery unchanged and the exception reaches the caller.
        /// </summary>
        private void CreateQueryforDocument(int iObjectID, int iObject_type, int iInheritance, DataRow oSelectedRow, DataSet rdsLevels, ref ArrayList oQuery, ref CDBManager oDBManager, string sIPAddress, string sLoginName, DataTable oDtDefProperty)
        {

            // Receives every statement of the batch. Each branch replaces it with a new builder
            // before appending, so only the text from the last branch that starts a batch reaches
            // oQuery.
            StringBuilder sbOutput = null;
            string sColumns = String.Empty;
            string[] sQuery = null;
            DataSet dsLevels;
            DataSet rdsQuery;
            string sUpdateColumns = String.Empty;
            string sPreviousValue = String.Empty;
            // Set before the From_Parent lookup and cleared only once the parent's values are
            // written. If it is still true afterwards, the None block at the end runs and applies
            // the selected row instead.
            bool bInhChild = false;
            // Mail id checked by the IF NOT EXISTS guard. It comes from the parent row when that
            // row has one, and otherwise from oSelectedRow.
            string mailid = string.Empty;
            try
            {
                sbOutput = new StringBuilder();
                // The parent is found through genealogy.parent_geno_key, so only the object's
                // direct parent is read, never a more distant ancestor.
                if (iInheritance == (int)Security_Inheritance.From_Parent) //set Parent's inheritance on Child irrespective of whether overriden or not
                {
                    bInhChild = true;
                    sQuery = new string[1];
                    sQuery[0] = " select * from DP_LEVEL_DOC  where  geno_key in(SELECT parent_geno_key  FROM   genealogy WHERE  geno_key =" + iObjectID + ")";
                    dsLevels = oDBManager.GetData(sQuery);
                    // With no parent row, bInhChild stays true and the None block below applies
                    // oSelectedRow to the object.
                    if (dsLevels != null && dsLevels.Tables.Count > 0 && dsLevels.Tables[0].Rows.Count > 0)
                    {
                        // Fills sColumns from the parent's row through the ref parameter. An empty
                        // result skips the copy and leaves bInhChild true, so the fallback runs.
                        CreateColumnsforProperties(dsLevels.Tables[0].Rows[0], ref sColumns);
                        // Read before the length check so that the fallback path also sees the
                        // parent's mail id.
                        mailid = dsLevels.Tables[0].Rows[0]["IN_MAIL_ID"].ToString();
                        if (sColumns.Length > 0)
                        {
                            // Drops the final character, the trailing separator, as the To_Child
                            // builder in this method does with its own list, so the text can
                            // follow SET and be joined to ",is_modified".
                            sColumns = sColumns.Substring(0, sColumns.Length - 1);
                            if (mailid.Length == 0)
                                mailid = oSelectedRow["IN_MAIL_ID"].ToString(); //if no mailid given inherit it from selected root
                            sbOutput = new System.Text.StringBuilder();
                            // Appended ahead of the update so that, when the batch runs, the check
                            // still sees the stored IN_MAIL_ID. If the object's row does not
                            // already carry this mail id, its MAIL_FETCH_ON is set to NULL before
                            // the new value lands.
                            sbOutput.Append("IF NOT EXISTS (Select 1 from DP_LEVEL_DOC  WHERE GENO_KEY =" + iObjectID + "and IN_MAIL_ID ='" + CompileSQL(mailid) + "')UPDATE GENO_FETCH_MAIL SET MAIL_FETCH_ON = NULL WHERE GENO_KEY =" + iObjectID + " ");
                            // Copies the parent's values onto the object and onto every row whose
                            // is_modified points at the object, then points them all at the
                            // parent's key. Example: parent 10, object 25, descendant 40 with
                            // is_modified 25; rows 25 and 40 both get the values and is_modified
                            // 10. Convert.ToInt32 throws if GENO_KEY is not an integer string.
                            sbOutput.Append("update DP_LEVEL_DOC set " + sColumns + ",is_modified =" + Convert.ToInt32(dsLevels.Tables[0].Rows[0]["GENO_KEY"].ToString()) + " where geno_key =" + iObjectID + "OR is_modified =" + iObjectID + " ");
                            // Each of the following child tables is cleared for the object and
                            // then refilled with the parent's rows. This makes the copy a full
                            // replacement; a parent with no rows leaves the object with none.
                            sbOutput.Append("DELETE FROM DP_LEVEL_DOC_APPR_MAP WHERE GENO_KEY=" + iObjectID + " ");

                            sbOutput.Append("INSERT INTO DP_LEVEL_DOC_APPR_MAP (GENO_KEY, APP_STAT_CODE, DESCRIPTION,");
                            sbOutput.Append("CLIENT_CODE, RESPONSE_VALUE, FIRST_ANTICIPATED,REVISION_REQUIRED, ");
                            sbOutput.Append("LAST_EDITED_BY,LAST_EDITED_ON)SELECT " + iObjectID + " , APP_STAT_CODE, DESCRIPTION, ");
                            sbOutput.Append("CLIENT_CODE, RESPONSE_VALUE, FIRST_ANTICIPATED,REVISION_REQUIRED, ");
                            sbOutput.Append("LAST_EDITED_BY,LAST_EDITED_ON FROM DP_LEVEL_DOC_APPR_MAP WHERE GENO_KEY =" + Convert.ToInt32(dsLevels.Tables[0].Rows[0]["GENO_KEY"].ToString()) + " ");
                            // Default genealogy keys get the same delete-then-copy treatment,
                            // keyed by the parent's GENO_KEY.
                            sbOutput.Append("DELETE FROM DP_LEVEL_DOC_DEFAULT_GENO_KEY WHERE GENO_KEY=" + iObjectID + " ");
                            sbOutput.Append("INSERT INTO DP_LEVEL_DOC_DEFAULT_GENO_KEY (GENO_KEY,DEF_GENO_TYPE,DEF_GENO_KEY");
                            sbOutput.Append(")SELECT " + iObjectID + " , DEF_GENO_TYPE, DEF_GENO_KEY ");
                            sbOutput.Append(" FROM DP_LEVEL_DOC_DEFAULT_GENO_KEY WHERE GENO_KEY =" + Convert.ToInt32(dsLevels.Tables[0].Rows[0]["GENO_KEY"].ToString()) + " ");
                            // The file-name structure rows are copied with SL_NO unchanged, so the
                            // parent's order of properties and separators carries over to the
                            // object.
                            sbOutput.Append("DELETE FROM DP_LEVEL_DOC_FILENAME_STRUCTURE WHERE GENO_KEY=" + iObjectID + " ");
                            sbOutput.Append("INSERT INTO DP_LEVEL_DOC_FILENAME_STRUCTURE (GENO_KEY,PROPERTY_ID,SEPARATOR,SL_NO");
                            sbOutput.Append(")SELECT " + iObjectID + " , PROPERTY_ID,SEPARATOR,SL_NO ");
                            sbOutput.Append(" FROM DP_LEVEL_DOC_FILENAME_STRUCTURE WHERE GENO_KEY =" + Convert.ToInt32(dsLevels.Tables[0].Rows[0]["GENO_KEY"].ToString()) + " ");

                            // Number options are copied column for column, apart from GENO_KEY,
                            // which becomes the object's key.
                            sbOutput.Append("DELETE FROM DP_LEVEL_DOC_AD_NUMBER_OPTION WHERE GENO_KEY =" + iObjectID + " ");
                            sbOutput.Append("INSERT INTO DP_LEVEL_DOC_AD_NUMBER_OPTION (GENO_KEY, OBJECT_PROPERTIES, NUMBER_FROM, ");
                            sbOutput.Append("NUMBER_LENGTH, LAST_EDITED_BY, LAST_EDITED_ON,NUMBER_TO,POSITION_FROM,POSITION_TO )");
                            sbOutput.Append("SELECT " + iObjectID + ", OBJECT_PROPERTIES, NUMBER_FROM, ");
                            sbOutput.Append("NUMBER_LENGTH,LAST_EDITED_BY,LAST_EDITED_ON,NUMBER_TO,POSITION_FROM,POSITION_TO ");
                            sbOutput.Append("FROM DP_LEVEL_DOC_AD_NUMBER_OPTION WHERE GENO_KEY =" + Convert.ToInt32(dsLevels.Tables[0].Rows[0]["GENO_KEY"].ToString()) + " ");

                            // Checkout and copy-out path settings come next; PROJECT_ID and
                            // IS_OVERRIDE_PATH are copied exactly as the parent has them.
                            sbOutput.Append("DELETE FROM DOC_CHECKOUT_PATH_CONFIG WHERE GENO_KEY=" + iObjectID + " ");
                            sbOutput.Append("INSERT INTO DOC_CHECKOUT_PATH_CONFIG(GENO_KEY,CHKOUT_PATH,PROJECT_ID,IS_OVERRIDE_PATH)");
                            sbOutput.Append("SELECT " + iObjectID + ",CHKOUT_PATH,PROJECT_ID,IS_OVERRIDE_PATH ");
                            sbOutput.Append("FROM DOC_CHECKOUT_PATH_CONFIG WHERE GENO_KEY =" + Convert.ToInt32(dsLevels.Tables[0].Rows[0]["GENO_KEY"].ToString()) + " ");
                            sbOutput.Append(" DELETE FROM DOC_COPYOUT_PATH_CONFIG WHERE GENO_KEY=" + iObjectID + " ");
                            sbOutput.Append(" INSERT INTO DOC_COPYOUT_PATH_CONFIG( GENO_KEY, COPYOUT_PATH, PROJECT_ID, IS_OVERRIDE_PATH)");
                            sbOutput.Append("SELECT " + iObjectID + ", COPYOUT_PATH, PROJECT_ID, IS_OVERRIDE_PATH ");
                            sbOutput.Append(" FROM DOC_COPYOUT_PATH_CONFIG WHERE GENO_KEY =" + Convert.ToInt32(dsLevels.Tables[0].Rows[0]["GENO_KEY"].ToString()) + " ");
                            // Distribution options replace the object's existing ones in the same
                            // way.
                            sbOutput.Append(" DELETE FROM DISTRIBUTION_OPTION_GENEALOGY WHERE GENO_KEY=" + iObjectID + " ");
                            sbOutput.Append(" INSERT INTO DISTRIBUTION_OPTION_GENEALOGY( GENO_KEY,DOC_TYPE, NEED_REF_DOC)");
                            sbOutput.Append("SELECT " + iObjectID + ", DOC_TYPE, NEED_REF_DOC");
                            sbOutput.Append(" FROM DISTRIBUTION_OPTION_GENEALOGY WHERE GENO_KEY =" + Convert.ToInt32(dsLevels.Tables[0].Rows[0]["GENO_KEY"].ToString()) + " ");

                            // Doc Notification pool inheritance.....
                            sbOutput.Append(" DELETE FROM DP_LEVEL_DOC_NOTIFICATION_GROUP_POOL WHERE GENO_KEY=" + iObjectID + " ");
                            // The group pool and resource pool differ only in GROUP_CODE versus
                            // LOGIN_NAME; each is fully replaced from the parent's rows.
                            sbOutput.Append(" INSERT INTO DP_LEVEL_DOC_NOTIFICATION_GROUP_POOL( GENO_KEY,FILTER_PROJECTS, GROUP_CODE, CALENDAR_ID)");
                            sbOutput.Append("SELECT " + iObjectID + ", FILTER_PROJECTS, GROUP_CODE, CALENDAR_ID ");
                            sbOutput.Append(" FROM DP_LEVEL_DOC_NOTIFICATION_GROUP_POOL WHERE GENO_KEY =" + Convert.ToInt32(dsLevels.Tables[0].Rows[0]["GENO_KEY"].ToString()) + " ");
                            sbOutput.Append(" DELETE FROM DP_LEVEL_DOC_NOTIFICATION_RESOURCE_POOL WHERE GENO_KEY=" + iObjectID + " ");
                            sbOutput.Append(" INSERT INTO DP_LEVEL_DOC_NOTIFICATION_RESOURCE_POOL( GENO_KEY,FILTER_PROJECTS, LOGIN_NAME, CALENDAR_ID)");
                            sbOutput.Append("SELECT " + iObjectID + ",FILTER_PROJECTS, LOGIN_NAME, CALENDAR_ID ");
                            sbOutput.Append(" FROM DP_LEVEL_DOC_NOTIFICATION_RESOURCE_POOL WHERE GENO_KEY =" + Convert.ToInt32(dsLevels.Tables[0].Rows[0]["GENO_KEY"].ToString()) + " ");

                            // Clearing the flag here is what stops the None block from running
                            // again and overwriting the parent's values with oSelectedRow's.
                            bInhChild = false;
                        }
                    }
                }
                else if (iInheritance == (int)Security_Inheritance.To_Child && oSelectedRow != null) //set Parent's value on children when its overriden
                {
                    // Builds the SET list by hand from oSelectedRow's own columns rather than
                    // through CreateColumnsforProperties.
                    for (int i = 0; i < oSelectedRow.Table.Columns.Count; i++)
                    {
                        // ENABLE_WRENCH_DRIVE is pushed only when its value is "1", so children
                        // are never switched off through this path.
                        if (oSelectedRow.Table.Columns[i].ColumnName == "ENABLE_WRENCH_DRIVE" && oSelectedRow[i].ToString().Trim() != "1")
                            continue;
                        // Key and bookkeeping columns are left out, because is_modified is set
                        // separately and GENO_KEY must stay as each target's own key.
                        if (oSelectedRow.Table.Columns[i].ColumnName != "IS_MODIFIED" && oSelectedRow.Table.Columns[i].ColumnName != "GENO_KEY" && oSelectedRow.Table.Columns[i].ColumnName != "IS_INHERITED")
                        {
                            if (sColumns.Length == 0)
                            {
                                // While the list is still empty, an empty value is skipped
                                // outright, so the zero and one defaults below apply only after
                                // some column has been written.
                                if (oSelectedRow[i].ToString().Length > 0)
                                {
                                    // String and DateTime values are quoted after CompileSQL;
                                    // others are written raw. Example: DOC_TYPE "SPEC" and REV 3
                                    // give "DOC_TYPE = 'SPEC',REV = 3,".
                                    if (oSelectedRow.Table.Columns[i].DataType == typeof(string) || (oSelectedRow.Table.Columns[i].DataType == typeof(System.DateTime)))
                                    {
                                        sColumns = oSelectedRow.Table.Columns[i].ColumnName + " = " +
                                            "'" + CompileSQL(oSelectedRow[i].ToString()) + "'" + ",";
                                    }
                                    else
                                    {
                                        sColumns = oSelectedRow.Table.Columns[i].ColumnName + " = " +
                                            oSelectedRow[i].ToString() + ",";
                                    }
                                }
                            }
                            else
                            {
                                // Same formatting as the first entry, appended after the existing
                                // list.
                                if (oSelectedRow[i].ToString().Length > 0)
                                {
                                    if (oSelectedRow.Table.Columns[i].DataType == typeof(string) || (oSelectedRow.Table.Columns[i].DataType == typeof(System.DateTime)))
                                        sColumns = sColumns + oSelectedRow.Table.Columns[i].ColumnName + " = " + "'" + CompileSQL(oSelectedRow[i].ToString()) + "'" + ",";
                                    else
                                        sColumns = sColumns + oSelectedRow.Table.Columns[i].ColumnName + " = " + oSelectedRow[i].ToString() + ",";
                                }
                                else
                                {
                                    // An empty value in one of these four columns is written as 0,
                                    // and an empty CAN_CHANGE_NUM_LOGIC as 1. An empty value in
                                    // any other column is left out, so targets keep their current
                                    // value for it.
                                    if (oSelectedRow.Table.Columns[i].ColumnName == "DOC_NUM_TMPL_ID" ||
                                        oSelectedRow.Table.Columns[i].ColumnName == "USE_FILE_PROJECT" ||
                                        oSelectedRow.Table.Columns[i].ColumnName == "USE_FILE" ||
                                        oSelectedRow.Table.Columns[i].ColumnName == "SELECT_DOCUMENT_TEMPLATE")
                                        sColumns = sColumns + oSelectedRow.Table.Columns[i].ColumnName + "= 0,";
                                    else if (oSelectedRow.Table.Columns[i].ColumnName == "CAN_CHANGE_NUM_LOGIC")
                                        sColumns = sColumns + oSelectedRow.Table.Columns[i].ColumnName + "= 1,";


                                }
                            }
                        }
                    }

                    // With no value to push, no batch is built and this branch adds nothing to
                    // oQuery.
                    if (sColumns.Length > 0)
                    {
                        sColumns = sColumns.Substring(0, sColumns.Length - 1);
                        sbOutput = new System.Text.StringBuilder();
                        // Each row of rdsLevels' first table is a target; its GENO_KEY column must
                        // parse as an integer.
                        if (rdsLevels != null && rdsLevels.Tables.Count > 0 && rdsLevels.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i < rdsLevels.Tables[0].Rows.Count; i++)
                            {
                                if (sPreviousValue.Length > 0)
                                    sPreviousValue = rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString();
                                else
                                    sPreviousValue = sPreviousValue + "," + rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString();

                                // Each target gets a fresh previous-state table seeded from
                                // oDtDefProperty, while sUpdateColumns is shared by ref across all
                                // iterations and with the update call.
                                DataSet CurrentDataSet = new DataSet();
                                DataSet PreviousDataSet = new DataSet();
                                PreviousDataSet.Tables.Add();
                                PreviousDataSet.Tables[0].Merge(oDtDefProperty);
                                // These calls run as soon as the loop reaches the target, before
                                // the batch they belong to has been executed.
                                GetGenealogyProperties(Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()), ref CurrentDataSet, ref sUpdateColumns, ref oDBManager);
                                LogCreation(Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()), CurrentDataSet, PreviousDataSet, ref sUpdateColumns, ref oDBManager, sIPAddress, sLoginName);

                                // Targets take the pushed values and is_modified is set to the
                                // object's id, which the None flow later uses to find them.
                                sbOutput.Append("update DP_LEVEL_DOC set " + sColumns + ",is_modified =" + iObjectID + " where geno_key =" + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                // The object's own row is excluded from the child-table copy,
                                // since deleting its rows first would leave nothing to copy from.
                                if (iObjectID != Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()))
                                {
                                    // For each other target, every child table is cleared and
                                    // refilled from the object's rows, in the same table order as
                                    // the From_Parent flow.
                                    sbOutput.Append("DELETE FROM DP_LEVEL_DOC_APPR_MAP WHERE GENO_KEY=" + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");

                                    sbOutput.Append("INSERT INTO DP_LEVEL_DOC_APPR_MAP (GENO_KEY, APP_STAT_CODE, DESCRIPTION,");
                                    sbOutput.Append("CLIENT_CODE, RESPONSE_VALUE, FIRST_ANTICIPATED,REVISION_REQUIRED, ");
                                    sbOutput.Append("LAST_EDITED_BY,LAST_EDITED_ON)SELECT " + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " , APP_STAT_CODE, DESCRIPTION, ");
                                    sbOutput.Append("CLIENT_CODE, RESPONSE_VALUE, FIRST_ANTICIPATED,REVISION_REQUIRED, ");
                                    sbOutput.Append("LAST_EDITED_BY,LAST_EDITED_ON FROM DP_LEVEL_DOC_APPR_MAP WHERE GENO_KEY =" + iObjectID + " ");
                                    sbOutput.Append("DELETE FROM DP_LEVEL_DOC_DEFAULT_GENO_KEY WHERE GENO_KEY=" + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append("INSERT INTO DP_LEVEL_DOC_DEFAULT_GENO_KEY (GENO_KEY,DEF_GENO_TYPE,DEF_GENO_KEY");
                                    sbOutput.Append(")SELECT  " + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " , DEF_GENO_TYPE, DEF_GENO_KEY ");
                                    sbOutput.Append(" FROM DP_LEVEL_DOC_DEFAULT_GENO_KEY WHERE GENO_KEY=" + iObjectID + " ");


                                    sbOutput.Append("DELETE FROM DP_LEVEL_DOC_FILENAME_STRUCTURE WHERE GENO_KEY=" + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append("INSERT INTO DP_LEVEL_DOC_FILENAME_STRUCTURE (GENO_KEY,PROPERTY_ID,SEPARATOR,SL_NO");
                                    sbOutput.Append(")SELECT  " + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " , PROPERTY_ID, SEPARATOR, SL_NO ");
                                    sbOutput.Append(" FROM DP_LEVEL_DOC_FILENAME_STRUCTURE WHERE GENO_KEY=" + iObjectID + " ");

                                    sbOutput.Append("DELETE FROM DP_LEVEL_DOC_AD_NUMBER_OPTION WHERE GENO_KEY =" + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append("INSERT INTO DP_LEVEL_DOC_AD_NUMBER_OPTION (GENO_KEY, OBJECT_PROPERTIES, NUMBER_FROM, ");
                                    sbOutput.Append("NUMBER_LENGTH, LAST_EDITED_BY, LAST_EDITED_ON,NUMBER_TO,POSITION_FROM,POSITION_TO )");
                                    sbOutput.Append("SELECT " + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + ", OBJECT_PROPERTIES, NUMBER_FROM, ");
                                    sbOutput.Append("NUMBER_LENGTH,LAST_EDITED_BY,LAST_EDITED_ON,NUMBER_TO,POSITION_FROM,POSITION_TO ");
                                    sbOutput.Append("FROM DP_LEVEL_DOC_AD_NUMBER_OPTION WHERE GENO_KEY =" + iObjectID + " ");


                                    sbOutput.Append("DELETE FROM DOC_CHECKOUT_PATH_CONFIG WHERE GENO_KEY=" + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append("INSERT INTO DOC_CHECKOUT_PATH_CONFIG(GENO_KEY,CHKOUT_PATH,PROJECT_ID,IS_OVERRIDE_PATH)");
                                    sbOutput.Append("SELECT " + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + ",CHKOUT_PATH,PROJECT_ID,IS_OVERRIDE_PATH ");
                                    sbOutput.Append("FROM DOC_CHECKOUT_PATH_CONFIG WHERE GENO_KEY =" + iObjectID + " ");

                                    sbOutput.Append(" DELETE FROM DOC_COPYOUT_PATH_CONFIG WHERE GENO_KEY=" + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append(" INSERT INTO DOC_COPYOUT_PATH_CONFIG(GENO_KEY, COPYOUT_PATH, PROJECT_ID, IS_OVERRIDE_PATH ) ");
                                    sbOutput.Append("SELECT " + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + ",COPYOUT_PATH, PROJECT_ID, IS_OVERRIDE_PATH ");
                                    sbOutput.Append(" FROM DOC_COPYOUT_PATH_CONFIG WHERE GENO_KEY =" + iObjectID + " ");


                                    sbOutput.Append(" DELETE FROM DISTRIBUTION_OPTION_GENEALOGY WHERE GENO_KEY=" + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append(" INSERT INTO DISTRIBUTION_OPTION_GENEALOGY(GENO_KEY, DOC_TYPE, NEED_REF_DOC ) ");
                                    sbOutput.Append("SELECT " + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ,DOC_TYPE, NEED_REF_DOC");
                                    sbOutput.Append(" FROM DISTRIBUTION_OPTION_GENEALOGY WHERE GENO_KEY =" + iObjectID + " ");



                                    sbOutput.Append(" DELETE FROM DP_LEVEL_DOC_NOTIFICATION_GROUP_POOL WHERE GENO_KEY=" + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append(" INSERT INTO DP_LEVEL_DOC_NOTIFICATION_GROUP_POOL(GENO_KEY,FILTER_PROJECTS, GROUP_CODE, CALENDAR_ID ) ");
                                    sbOutput.Append("SELECT " + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ,FILTER_PROJECTS, GROUP_CODE, CALENDAR_ID");
                                    sbOutput.Append(" FROM DP_LEVEL_DOC_NOTIFICATION_GROUP_POOL WHERE GENO_KEY =" + iObjectID + " ");


                                    sbOutput.Append(" DELETE FROM DP_LEVEL_DOC_NOTIFICATION_RESOURCE_POOL WHERE GENO_KEY=" + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append(" INSERT INTO DP_LEVEL_DOC_NOTIFICATION_RESOURCE_POOL(GENO_KEY, FILTER_PROJECTS, LOGIN_NAME, CALENDAR_ID ) ");
                                    sbOutput.Append("SELECT " + Convert.ToInt32(rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " , FILTER_PROJECTS, LOGIN_NAME, CALENDAR_ID");
                                    sbOutput.Append(" FROM DP_LEVEL_DOC_NOTIFICATION_RESOURCE_POOL WHERE GENO_KEY =" + iObjectID + " ");

                                }
                            }
                        }
                    }
                }

                // Runs for None, and for From_Parent when no parent values were applied.
                if (iInheritance == (int)Security_Inheritance.None || bInhChild)
                {
                    // A null selected row means no statements are added here.
                    if (oSelectedRow != null)
                    {
                        // Appends to sColumns through ref; in the From_Parent fallback the list
                        // may already hold text from the parent step.
                        CreateColumnsforProperties(oSelectedRow, ref sColumns);

                        if (sColumns.Length > 0)
                        {
                            sColumns = sColumns.Substring(0, sColumns.Length - 1);
                            // If no mail id was set by the parent step, the selected row's
                            // IN_MAIL_ID is used.
                            if (mailid.Length == 0)
                                mailid = oSelectedRow["IN_MAIL_ID"].ToString(); //if no mailid given inherit it from selected root
                            sQuery = null;
                            sQuery = new string[1];
                            rdsQuery = new DataSet();
                            // Collects rows already marked with the object's id, leaving out the
                            // object itself. This read runs before the batch executes, so it
                            // reflects the marks as they stand at that point.
                            sQuery[0] = " select GENO_KEY from DP_LEVEL_DOC  where is_modified =" + iObjectID + "and geno_key <>" + iObjectID;
                            rdsQuery = oDBManager.GetData(sQuery);
                            // Discards any earlier text, so this block's statements make up the
                            // whole batch.
                            sbOutput = new System.Text.StringBuilder();
                            DataSet CurrentDataSet = new DataSet();
                            DataSet PreviousDataSet = new DataSet();
                            PreviousDataSet.Tables.Add();
                            PreviousDataSet.Tables[0].Merge(oDtDefProperty);
                            GetGenealogyProperties(iObjectID, ref CurrentDataSet, ref sUpdateColumns, ref oDBManager);
                            LogCreation(iObjectID, CurrentDataSet, PreviousDataSet, ref sUpdateColumns, ref oDBManager, sIPAddress, sLoginName);
                            // Placed before the update for the same reason as in the From_Parent
                            // flow: the check has to see the stored mail id before it changes.
                            sbOutput.Append("IF NOT EXISTS (Select 1 from DP_LEVEL_DOC  WHERE GENO_KEY =" + iObjectID + "and IN_MAIL_ID ='" + CompileSQL(mailid) + "')UPDATE GENO_FETCH_MAIL SET MAIL_FETCH_ON = NULL WHERE GENO_KEY =" + iObjectID + " ");
                            // Writes the values onto the object and onto every row already marked
                            // with it. Example: object 25 and rows 40 and 41 with is_modified 25
                            // all receive the list and keep is_modified 25.
                            sbOutput.Append("update DP_LEVEL_DOC set " + sColumns + ",is_modified =" + iObjectID + " where geno_key =" + iObjectID + " OR is_modified=" + iObjectID + " ");

                            // With no marked rows, only the object's own row is changed; its child
                            // tables are left as they are.
                            if (rdsQuery != null && rdsQuery.Tables.Count > 0 && rdsQuery.Tables[0].Rows.Count > 0)
                            {
                                for (int i = 0; i < rdsQuery.Tables[0].Rows.Count; i++)
                                {
                                    // Each marked row has its child tables replaced with copies of
                                    // the object's rows. The object's own tables are never deleted
                                    // here, because the query excluded its key.
                                    sbOutput.Append("DELETE FROM DP_LEVEL_DOC_APPR_MAP WHERE GENO_KEY =" + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");

                                    sbOutput.Append("INSERT INTO DP_LEVEL_DOC_APPR_MAP (GENO_KEY, APP_STAT_CODE, DESCRIPTION,");
                                    sbOutput.Append("CLIENT_CODE, RESPONSE_VALUE, FIRST_ANTICIPATED,REVISION_REQUIRED, ");
                                    sbOutput.Append("LAST_EDITED_BY,LAST_EDITED_ON)SELECT " + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " , APP_STAT_CODE, DESCRIPTION, ");
                                    sbOutput.Append("CLIENT_CODE, RESPONSE_VALUE, FIRST_ANTICIPATED,REVISION_REQUIRED, ");
                                    sbOutput.Append("LAST_EDITED_BY,LAST_EDITED_ON FROM DP_LEVEL_DOC_APPR_MAP WHERE GENO_KEY =" + iObjectID + " ");

                                    sbOutput.Append("DELETE FROM DP_LEVEL_DOC_FILENAME_STRUCTURE WHERE GENO_KEY =" + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append("INSERT INTO DP_LEVEL_DOC_FILENAME_STRUCTURE (GENO_KEY,PROPERTY_ID,SEPARATOR,SL_NO");
                                    sbOutput.Append(")SELECT  " + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " , PROPERTY_ID, SEPARATOR, SL_NO");
                                    sbOutput.Append(" FROM DP_LEVEL_DOC_FILENAME_STRUCTURE WHERE GENO_KEY=" + iObjectID + " ");


                                    sbOutput.Append("DELETE FROM DP_LEVEL_DOC_DEFAULT_GENO_KEY WHERE GENO_KEY =" + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append("INSERT INTO DP_LEVEL_DOC_DEFAULT_GENO_KEY (GENO_KEY,DEF_GENO_TYPE,DEF_GENO_KEY");
                                    sbOutput.Append(")SELECT  " + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " , DEF_GENO_TYPE, DEF_GENO_KEY ");
                                    sbOutput.Append(" FROM DP_LEVEL_DOC_DEFAULT_GENO_KEY WHERE GENO_KEY=" + iObjectID + " ");



                                    sbOutput.Append("DELETE FROM DP_LEVEL_DOC_AD_NUMBER_OPTION WHERE GENO_KEY =" + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append("INSERT INTO DP_LEVEL_DOC_AD_NUMBER_OPTION (GENO_KEY, OBJECT_PROPERTIES, NUMBER_FROM, ");
                                    sbOutput.Append("NUMBER_LENGTH, LAST_EDITED_BY, LAST_EDITED_ON,NUMBER_TO,POSITION_FROM,POSITION_TO )");
                                    sbOutput.Append("SELECT " + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + ", OBJECT_PROPERTIES, NUMBER_FROM, ");
                                    sbOutput.Append("NUMBER_LENGTH,LAST_EDITED_BY,LAST_EDITED_ON,NUMBER_TO,POSITION_FROM,POSITION_TO ");
                                    sbOutput.Append("FROM DP_LEVEL_DOC_AD_NUMBER_OPTION WHERE GENO_KEY =" + iObjectID + " ");


                                    sbOutput.Append("DELETE FROM DOC_CHECKOUT_PATH_CONFIG WHERE GENO_KEY =" + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append("INSERT INTO DOC_CHECKOUT_PATH_CONFIG (GENO_KEY,CHKOUT_PATH,PROJECT_ID,IS_OVERRIDE_PATH");
                                    sbOutput.Append(")SELECT " + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ,");
                                    sbOutput.Append("CHKOUT_PATH,PROJECT_ID,IS_OVERRIDE_PATH FROM DOC_CHECKOUT_PATH_CONFIG WHERE GENO_KEY =" + iObjectID + " ");

                                    sbOutput.Append(" DELETE FROM DOC_COPYOUT_PATH_CONFIG WHERE GENO_KEY =" + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append(" INSERT INTO DOC_COPYOUT_PATH_CONFIG (GENO_KEY, COPYOUT_PATH, PROJECT_ID, IS_OVERRIDE_PATH");
                                    sbOutput.Append(" ) SELECT " + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ,");
                                    sbOutput.Append(" COPYOUT_PATH, PROJECT_ID, IS_OVERRIDE_PATH FROM DOC_COPYOUT_PATH_CONFIG WHERE GENO_KEY =" + iObjectID + " ");


                                    sbOutput.Append(" DELETE FROM DISTRIBUTION_OPTION_GENEALOGY WHERE GENO_KEY =" + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append(" INSERT INTO DISTRIBUTION_OPTION_GENEALOGY (GENO_KEY,DOC_TYPE, NEED_REF_DOC");
                                    sbOutput.Append(" ) SELECT " + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ,");
                                    sbOutput.Append(" DOC_TYPE, NEED_REF_DOC FROM DISTRIBUTION_OPTION_GENEALOGY WHERE GENO_KEY =" + iObjectID + " ");



                                    sbOutput.Append(" DELETE FROM DP_LEVEL_DOC_NOTIFICATION_GROUP_POOL WHERE GENO_KEY =" + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append(" INSERT INTO DP_LEVEL_DOC_NOTIFICATION_GROUP_POOL (GENO_KEY,FILTER_PROJECTS, GROUP_CODE, CALENDAR_ID");
                                    sbOutput.Append(" ) SELECT " + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ,");
                                    sbOutput.Append(" FILTER_PROJECTS, GROUP_CODE, CALENDAR_ID FROM DP_LEVEL_DOC_NOTIFICATION_GROUP_POOL WHERE GENO_KEY =" + iObjectID + " ");


                                    sbOutput.Append(" DELETE FROM DP_LEVEL_DOC_NOTIFICATION_RESOURCE_POOL WHERE GENO_KEY =" + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ");
                                    sbOutput.Append(" INSERT INTO DP_LEVEL_DOC_NOTIFICATION_RESOURCE_POOL (GENO_KEY,FILTER_PROJECTS, LOGIN_NAME, CALENDAR_ID ");
                                    sbOutput.Append(" ) SELECT " + Convert.ToInt32(rdsQuery.Tables[0].Rows[i]["GENO_KEY"].ToString()) + " ,");
                                    sbOutput.Append(" FILTER_PROJECTS, LOGIN_NAME, CALENDAR_ID FROM DP_LEVEL_DOC_NOTIFICATION_RESOURCE_POOL WHERE GENO_KEY =" + iObjectID + " ");
                                }
                            }
                        }
                    }
                }

                // A builder that was created but never appended to is empty and is not added, so
                // oQuery never receives an empty batch from this method.
                if (sbOutput != null && sbOutput.Length > 0)
                    oQuery.Add(sbOutput.ToString());
            }
            finally
            {
                // Clears only the local references; the string already added to oQuery stays in
                // place.
                sbOutput = null;
                sQuery = null;
            }
        }

    }
}
