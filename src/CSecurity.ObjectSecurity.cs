/*
 * Annotates the rows of a caller-supplied object-access DataSet in place with security facts read
 * from the database. The facts are whether the user sits in an active guided workflow routing,
 * each object's genealogy key, project and WBS edit permission, user and group document
 * permission, and the secured flag of a genealogy level. Each check reads table 0 of
 * rdsObjectAccess and stops early when it is null or empty or holds a row with OBJECT_ID -1. It
 * then builds an integer id list through SM_ToSqlInteger, runs its query through
 * CDBManager.GetData and writes columns such as OBJECT_PERMISSION, SEC_MESSAGE, GENO_KEY or
 * SECURE_GENO onto the matching rows. SM_CheckSecuredGenealogySecurity filters on GENO_KEY, which
 * SM_IsObjectHavingGenealogy is the method here that fills, so the genealogy lookup has to have
 * run first for it to find keys.
 */
namespace WrenchBizLogic
{
    using System;
    using WrenchSrvShared;

    /// <summary>
    /// Provides properties and methods for user Security object in Wrench.
    /// </summary>
    public partial class CSecurity
    {
        #region Private Methods
        /// <summary>
        /// Checking user in active work flow stage.
        /// </summary>
        /// <param name="iObjectType">Get object type</param>
        /// <param name="iObjectAccess">Get object access</param>
        /// <param name="rdsObjectAccess">Result Dataset</param>
        /// <param name="sLoginName"> User name</param>
        private void WF_IsUserInActiveWFStage(CSecurity.SecurityObjectType iObjectType, CSecurity.SecurityAccess iObjectAccess, ref System.Data.DataSet rdsObjectAccess, string sLoginName)
        {
            // sRunIds builds a comma-separated list of workflow run ids.
            string sRunIdFilter = string.Empty;
            string sRunIds = string.Empty;
            var rdsUserRights = new System.Data.DataSet();
            CDBManager dbMgr = null;
            System.Text.StringBuilder sbSQL = null;
            // The finally block only clears local references, so any exception from the query,
            // from Convert.ToInt32 or from a missing column passes on to the caller.
            try
            {
                dbMgr = new CDBManager();
                // Guard: a null dataset, a dataset with no tables or an empty first table returns
                // at once with nothing changed.
                if (rdsObjectAccess == null || rdsObjectAccess.Tables.Count < 1 || rdsObjectAccess.Tables[0].Rows.Count < 1)
                {
                    return;
                }

                // After the guard above this test is always true; it only scopes the sentinel
                // lookup.
                if (rdsObjectAccess.Tables[0].Rows.Count > 0)
                {
                    // A row with OBJECT_ID -1 makes the method return before any query, so every
                    // row keeps its current USER_IN_ACTIVE value.
                    var arrRows = rdsObjectAccess.Tables[0].Select("OBJECT_ID = -1");
                    if (arrRows.Length > 0)
                    {
                        return;
                    }

                    arrRows = null;
                }

                // Collects the non-empty WF_RUN_ID values. SM_ToSqlInteger reparses each one, so a
                // non-numeric run id throws here. For example, rows with run ids "12", "" and "40"
                // give "12,40".
                foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
                {
                    if (drRow["WF_RUN_ID"].ToString().Length > 0)
                    {
                        if (sRunIds.Length == 0)
                        {
                            sRunIds = SM_ToSqlInteger(drRow["WF_RUN_ID"].ToString());
                        }
                        else
                        {
                            sRunIds = sRunIds + "," + SM_ToSqlInteger(drRow["WF_RUN_ID"].ToString());
                        }
                    }
                }

                // The single or IN form is chosen by row count, not by how many ids were found.
                // One row with id 12 gives "WR.RUN_ID =12". Two rows with ids 12 and 40 give "
                // WR.RUN_ID in (12,40)". Many rows with a single id still use the IN form with one
                // value.
                if (rdsObjectAccess.Tables[0].Rows.Count == 1)
                {
                    sRunIdFilter = "WR.RUN_ID =" + sRunIds;
                }
                else if (rdsObjectAccess.Tables[0].Rows.Count > 1)
                {
                    sRunIdFilter = " WR.RUN_ID in (" + sRunIds + ")";
                }

                // When no row carries a run id, no query is built and the rows are left
                // unchanged.
                if (sRunIds.Length > 0 && sRunIdFilter.Length > 0)
                {
                    sbSQL = new System.Text.StringBuilder();
                    // Joins the routing history to its run and keeps entries with STATUS 0 on both
                    // tables, sent to this login and with GUIDED_UNGUIDED 1. RUN_ID is returned so
                    // the results can be matched back to rows by run.
                    sbSQL.Append("select WFRH.SENT_TO,WFRH.RUN_ID from WF_RUN_ROUTING_HISTORY WFRH,WF_RUN WR WHERE WR.RUN_ID");
                    sbSQL.Append(" = WFRH.RUN_ID AND " + sRunIdFilter + " ");
                    sbSQL.Append(" and ");
                    sbSQL.Append(" WFRH.STATUS = 0 AND WR.STATUS = 0 and WFRH.SENT_TO = '" + CTools.CompileSQL(sLoginName) + "' AND WFRH.GUIDED_UNGUIDED = 1");
                }
                else
                {
                    return;
                }

                if (sbSQL != null && sbSQL.Length > 0)
                {
                    // sbSQL is always set and non-empty here, because the else branch above has
                    // already returned.
                    rdsUserRights = dbMgr.GetData(sbSQL.ToString());
                }

                sbSQL = null;
                // Unlike the other checks, a missing result of a query that ran is an error, not
                // a silent return.
                if (rdsUserRights == null || rdsUserRights.Tables.Count < 1)
                {
                    throw new System.ApplicationException("Failed to read work flow details.");
                }
                else
                {
                    // With no matching routing entries no row is touched and AcceptChanges is not
                    // called.
                    if (rdsUserRights.Tables[0].Rows.Count > 0)
                    {
                        System.Data.DataRow[] rows = null;
                        foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
                        {
                            if (drRow["WF_RUN_ID"].ToString().Length > 0)
                            {
                                // Each row's WF_RUN_ID is parsed again to build a filter such as
                                // "RUN_ID=12", and any match flags the row. Rows without a match
                                // keep whatever USER_IN_ACTIVE value they had, because nothing
                                // here sets it back to 0.
                                rows = rdsUserRights.Tables[0].Select("RUN_ID=" + System.Convert.ToInt32(drRow["WF_RUN_ID"].ToString()));
                                if (rows.Length > 0)
                                {
                                    drRow["USER_IN_ACTIVE"] = 1;
                                }
                            }

                            rows = null;
                        }

                        // Commits the USER_IN_ACTIVE edits so the caller's dataset shows no
                        // pending row changes afterwards.
                        rdsObjectAccess.AcceptChanges();
                    }
                }
            }
            finally
            {
                rdsUserRights = null;
                sbSQL = null;
                dbMgr = null;
            }
        }

        /// <summary>
        /// Checking Genealogy Security.
        /// </summary>
        /// <param name="iObjectType">Getting Object Type as a Propertie</param>
        /// <param name="rdsObjectAccess">Getting Dataset as reference.</param>
        /// <param name="sLoginName">Getting Login name as a propertie.</param>
        /// <returns>Returning boolean value.</returns>
        private bool SM_IsObjectHavingGenealogy(CSecurity.SecurityObjectType iObjectType, ref System.Data.DataSet rdsObjectAccess, string sLoginName)
        {
            string sColumnName = string.Empty;
            var sTableName = string.Empty;
            var sObjectIds = string.Empty;
            var sObjectFilter = string.Empty;
            var rdsGenealogy = new System.Data.DataSet();
            // Stays false on every early return. It becomes true only when a supported type leaves
            // the switch through break. That happens when the id list was empty and no query ran,
            // or when the query returned rows, whether or not any row got a GENO_KEY.
            var bHasGenealogy = false;
            CDBManager dbMgr = null;
            System.Text.StringBuilder sbSQL = null;
            try
            {
                dbMgr = new CDBManager();
                if (rdsObjectAccess == null || rdsObjectAccess.Tables.Count < 1 || rdsObjectAccess.Tables[0].Rows.Count < 1)
                {
                    return bHasGenealogy;
                }

                if (rdsObjectAccess.Tables[0].Rows.Count > 0)
                {
                    var arrRows = rdsObjectAccess.Tables[0].Select("OBJECT_ID = -1");
                    if (arrRows.Length > 0)
                    {
                        return bHasGenealogy;
                    }

                    arrRows = null;
                }

                // Only the five listed object types map to a table. Any other type takes default
                // and returns false without touching the rows.
                switch (iObjectType)
                {
                    // Get Associated Tables
                    case CSecurity.SecurityObjectType.Documents:
                    case CSecurity.SecurityObjectType.Part:
                    case CSecurity.SecurityObjectType.Task:
                    case CSecurity.SecurityObjectType.Project:
                    case CSecurity.SecurityObjectType.ProductStructure:
                        // Picks the table holding each object and its id column. For example, Part
                        // reads PART_MASTER by PART_ID, and Documents reads DOC_INFO by IDOC_ID.
                        switch (iObjectType)
                        {
                            case CSecurity.SecurityObjectType.Documents:
                                sTableName = "DOC_INFO";
                                sColumnName = "IDOC_ID";
                                break;
                            case CSecurity.SecurityObjectType.Part:
                                sTableName = "PART_MASTER";
                                sColumnName = "PART_ID";
                                break;
                            case CSecurity.SecurityObjectType.Task:
                                sTableName = "WBS_DETAILS";
                                sColumnName = "TASK_ID";
                                break;
                            case CSecurity.SecurityObjectType.Project:
                                sTableName = "ORDER_MASTER";
                                sColumnName = "ORDER_ID";
                                break;
                            case CSecurity.SecurityObjectType.ProductStructure:
                                sTableName = "BOM_HDR";
                                sColumnName = "BOM_ID";
                                break;
                        }

                        // Builds the id list from non-empty OBJECT_ID values. For example, ids 5
                        // and 9 give "5,9"; a non-numeric id throws inside SM_ToSqlInteger.
                        foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
                        {
                            if (drRow["OBJECT_ID"].ToString().Length > 0)
                            {
                                if (sObjectIds.Length == 0)
                                {
                                    sObjectIds = SM_ToSqlInteger(drRow["OBJECT_ID"].ToString());
                                }
                                else
                                {
                                    sObjectIds = sObjectIds + "," + SM_ToSqlInteger(drRow["OBJECT_ID"].ToString());
                                }
                            }
                        }

                        // The filter form again follows the row count: one row with id 5 gives
                        // "WHERE PART_ID = 5", and two rows give "WHERE PART_ID in(5,9)".
                        if (rdsObjectAccess.Tables[0].Rows.Count == 1)
                        {
                            sObjectFilter = "WHERE " + sColumnName + " = " + sObjectIds;
                        }
                        else if (rdsObjectAccess.Tables[0].Rows.Count > 1)
                        {
                            sObjectFilter = "WHERE " + sColumnName + " in(" + sObjectIds + ")";
                        }

                        if (sObjectIds.Length > 0 && sTableName.Length > 0 && sColumnName.Length > 0)
                        {
                            sbSQL = new System.Text.StringBuilder();
                            // For product structures the key comes from GENEALOGY joined to
                            // BOM_HDR by category, limited to GEN.OBJECT = 8. The filter's BOM_ID
                            // then refers to BOM_HDR, and BOM_ID is returned so rows can be
                            // matched on it below.
                            if (iObjectType == CSecurity.SecurityObjectType.ProductStructure)
                            {
                                sbSQL.Append("SELECT DISTINCT GEN.GENO_KEY,BH.BOM_CATEGORY_ID,BH.BOM_ID FROM GENEALOGY GEN ");
                                sbSQL.Append(" LEFT OUTER JOIN BOM_HDR BH ON BH.BOM_CATEGORY_ID = GEN.OBJECT_CATEGORY ");
                                sbSQL.Append(sObjectFilter + " AND GEN.OBJECT = 8");
                            }
                            else
                            {
                                // Other types read GENO_KEY and the id column straight from the
                                // object's own table. For example: "SELECT GENO_KEY,PART_ID FROM
                                // PART_MASTER WHERE PART_ID = 5".
                                sbSQL.Append("SELECT GENO_KEY," + sColumnName + " FROM " + sTableName + " " + sObjectFilter);
                            }

                            if (sbSQL != null && sbSQL.Length > 0)
                            {
                                rdsGenealogy = dbMgr.GetData(sbSQL.ToString());
                            }

                            sbSQL = null;
                            // A null or empty result returns false with no rows changed. This is
                            // the only way a supported type gets false once the guards have
                            // passed.
                            if (rdsGenealogy == null || rdsGenealogy.Tables.Count < 1 || rdsGenealogy.Tables[0].Rows.Count < 1)
                            {
                                return bHasGenealogy;
                            }

                            if (rdsGenealogy.Tables[0].Rows.Count > 0)
                            {
                                System.Data.DataRow[] rows = null;
                                foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
                                {
                                    if (drRow["OBJECT_ID"].ToString().Length > 0)
                                    {
                                        // Matches each row on the id column chosen above, for
                                        // example "PART_ID = 5". Only the first matching record is
                                        // used when several share an id, and rows with no match
                                        // keep their GENO_KEY.
                                        rows = rdsGenealogy.Tables[0].Select(sColumnName + " = " + System.Convert.ToInt32(drRow["OBJECT_ID"].ToString()));
                                        if (rows.Length > 0)
                                        {
                                            // Stored as it is read, so a record without a
                                            // GENO_KEY leaves the row's GENO_KEY null.
                                            drRow["GENO_KEY"] = rows[0]["GENO_KEY"];
                                        }
                                    }

                                    rows = null;
                                }
                            }
                        }

                        // Leaving the switch here, rather than through default, is what lets the
                        // method return true.
                        break;
                    default:
                        return bHasGenealogy;
                }

                bHasGenealogy = true;
                return bHasGenealogy;
            }
            finally
            {
                dbMgr = null;
                sbSQL = null;
                rdsGenealogy = null;
            }
        }

        /// <summary>
        /// Checking project Object securities
        /// </summary>
        /// <param name="rdsObjectAccess">The object access dataset</param>
        /// <param name="sLoginName">The login name</param>
        /// <param name="iObjectType">The object type</param>
        private void SM_ProjectObjectSecurity(ref System.Data.DataSet rdsObjectAccess, string sLoginName, CSecurity.SecurityObjectType iObjectType)
        {
            var sPermissionColumn = string.Empty;
            var sObjectIds = string.Empty;
            var sObjectFilter = string.Empty;
            var sNoPermissionMessage = string.Empty;
            var rdsUserRights = new System.Data.DataSet();
            CDBManager dbMgr = null;
            System.Text.StringBuilder sbSQL = null;
            try
            {
                dbMgr = new CDBManager();
                if (rdsObjectAccess == null || rdsObjectAccess.Tables.Count < 1 || rdsObjectAccess.Tables[0].Rows.Count < 1)
                {
                    return;
                }

                if (rdsObjectAccess.Tables[0].Rows.Count > 0)
                {
                    var arrRows = rdsObjectAccess.Tables[0].Select("OBJECT_ID = -1");
                    if (arrRows.Length > 0)
                    {
                        return;
                    }

                    arrRows = null;
                }

                // Only Project and WorkBreakdownStructure are handled; any other type leaves every
                // row untouched.
                if (iObjectType == CSecurity.SecurityObjectType.Project || iObjectType == CSecurity.SecurityObjectType.WorkBreakdownStructure)
                {
                    // Both branches use the same project message. The WBS-specific message is only
                    // written in the WBS_USERS pass further down.
                    if (iObjectType == CSecurity.SecurityObjectType.Project)
                    {
                        sPermissionColumn = "EDIT_PROJECT";
                        sNoPermissionMessage = "You do not have edit security permission in this project/enquiry.";
                    }
                    else if (iObjectType == CSecurity.SecurityObjectType.WorkBreakdownStructure)
                    {
                        // For WBS this holds a two-column select list. Further down it is reset to
                        // the bare column name so it can index the result row.
                        sPermissionColumn = "WBS_PERMISSION,WBS_HEADER.WBS_ID";
                        sNoPermissionMessage = "You do not have edit security permission in this project/enquiry.";
                    }

                    // With one row the id comes from that row alone. An empty OBJECT_ID gives no
                    // filter and so no query; the fresh DataSet then has no tables and the method
                    // returns at the result check.
                    if (rdsObjectAccess.Tables[0].Rows.Count == 1)
                    {
                        sObjectIds = SM_ToSqlInteger(rdsObjectAccess.Tables[0].Rows[0]["OBJECT_ID"].ToString());
                        if (sObjectIds.Length > 0)
                        {
                            if (iObjectType != CSecurity.SecurityObjectType.WorkBreakdownStructure)
                            {
                                // A project id of 7 gives " WHERE ORDER_ID = 7 AND
                                // ORDER_RES.LOGIN_NAME ='…'". For WBS, the order is found through
                                // WBS_HEADER by WBS_ID, and WBS_HEADER is joined so
                                // WBS_HEADER.WBS_ID can be selected.
                                sObjectFilter = " WHERE ORDER_ID = " + sObjectIds + " AND ORDER_RES.LOGIN_NAME ='" + CTools.CompileSQL(sLoginName) + "'";
                            }
                            else
                            {
                                sObjectFilter = " INNER JOIN WBS_HEADER ON WBS_HEADER.ORDER_ID = ORDER_RES.ORDER_ID WHERE ORDER_RES.ORDER_ID in(SELECT ORDER_ID FROM WBS_HEADER WHERE WBS_ID =" + sObjectIds + ") AND ORDER_RES.LOGIN_NAME ='" + CTools.CompileSQL(sLoginName) + "'";
                            }
                        }
                    }
                    else if (rdsObjectAccess.Tables[0].Rows.Count > 1)
                    {
                        // Builds the comma list from the non-empty OBJECT_ID values. For example,
                        // ids 7 and 8 give "7,8" and the filter "ORDER_ID in(7,8)".
                        foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
                        {
                            if (drRow["OBJECT_ID"].ToString().Length > 0)
                            {
                                if (sObjectIds.Length == 0)
                                {
                                    sObjectIds = SM_ToSqlInteger(drRow["OBJECT_ID"].ToString());
                                }
                                else
                                {
                                    sObjectIds = sObjectIds + "," + SM_ToSqlInteger(drRow["OBJECT_ID"].ToString());
                                }
                            }
                        }

                        if (sObjectIds.Length > 0)
                        {
                            if (iObjectType != CSecurity.SecurityObjectType.WorkBreakdownStructure)
                            {
                                sObjectFilter = " WHERE ORDER_ID in(" + sObjectIds + ")AND ORDER_RES.LOGIN_NAME ='" + CTools.CompileSQL(sLoginName) + "'";
                            }
                            else
                            {
                                sObjectFilter = " INNER JOIN WBS_HEADER ON WBS_HEADER.ORDER_ID = ORDER_RES.ORDER_ID WHERE ORDER_RES.ORDER_ID in(SELECT ORDER_ID FROM WBS_HEADER WHERE WBS_ID in (" + sObjectIds + ")) AND ORDER_RES.LOGIN_NAME ='" + CTools.CompileSQL(sLoginName) + "'";
                            }
                        }
                    }

                    if (sPermissionColumn.Length > 0 && sObjectFilter.Length > 0)
                    {
                        sbSQL = new System.Text.StringBuilder();
                        // The select list is the permission column plus ORDER_RES.ORDER_ID, for
                        // example "SELECT EDIT_PROJECT,ORDER_RES.ORDER_ID FROM ORDER_RES WHERE …".
                        // For WBS, a SELECT on WBS_USERS for the login and the same WBS ids is
                        // appended to the same text.
                        sbSQL.Append("SELECT " + sPermissionColumn + ",ORDER_RES.ORDER_ID FROM ORDER_RES " + sObjectFilter);
                        if (iObjectType == CSecurity.SecurityObjectType.WorkBreakdownStructure)
                        {
                            sbSQL.Append("SELECT WBS_PERMISSION,WBS_ID FROM WBS_USERS WHERE LOGIN_NAME ='" + CTools.CompileSQL(sLoginName) + "' AND WBS_ID in(" + sObjectIds + ")");
                        }
                    }

                    if (sbSQL != null && sbSQL.Length > 0)
                    {
                        rdsUserRights = dbMgr.GetData(sbSQL.ToString());
                    }

                    sbSQL = null;
                    // When no query ran or the read gave no table, the method returns with every
                    // row as it was.
                    if (rdsUserRights == null || rdsUserRights.Tables.Count < 1)
                    {
                        return;
                    }

                    // When ORDER_RES has no entry for this login on any of the objects, every row
                    // is denied: permission 0 with the message, including rows whose OBJECT_ID is
                    // empty.
                    if (rdsUserRights.Tables[0].Rows.Count < 1)
                    {
                        foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
                        {
                            drRow["OBJECT_PERMISSION"] = 0;
                            drRow["SEC_MESSAGE"] = sNoPermissionMessage;
                        }
                    }
                    else
                    {
                        if (rdsUserRights.Tables[0].Rows.Count > 0)
                        {
                            System.Data.DataRow[] rows = null;
                            foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
                            {
                                if (drRow["OBJECT_ID"].ToString().Length > 0)
                                {
                                    if (iObjectType == CSecurity.SecurityObjectType.WorkBreakdownStructure)
                                    {
                                        // WBS rows are looked up by WBS_ID in the first result
                                        // table, and project rows by ORDER_ID.
                                        rows = rdsUserRights.Tables[0].Select("WBS_ID =" + System.Convert.ToInt32(drRow["OBJECT_ID"].ToString()));
                                        sPermissionColumn = "WBS_PERMISSION";
                                    }
                                    else
                                    {
                                        rows = rdsUserRights.Tables[0].Select("ORDER_ID =" + System.Convert.ToInt32(drRow["OBJECT_ID"].ToString()));
                                    }

                                    if (rows.Length > 0)
                                    {
                                        // A stored 0 denies and writes the message, and a 1
                                        // becomes OBJECT_PERMISSION 2. An empty value or any other
                                        // number leaves the row as it was. For example,
                                        // EDIT_PROJECT 1 for order 7 sets that row to 2.
                                        if (rows[0][sPermissionColumn].ToString().Length > 0 && System.Convert.ToInt32(rows[0][sPermissionColumn].ToString()) == 0)
                                        {
                                            drRow["OBJECT_PERMISSION"] = 0;
                                            drRow["SEC_MESSAGE"] = sNoPermissionMessage;
                                        }
                                        else if (rows[0][sPermissionColumn].ToString().Length > 0 && System.Convert.ToInt32(rows[0][sPermissionColumn].ToString()) == 1)
                                        {
                                            drRow["OBJECT_PERMISSION"] = 2;
                                        }
                                    }
                                }

                                rows = null;
                            }
                        }
                    }

                    // Runs only for WBS when the result has a second table with rows, and it
                    // overrides the first pass. A matching WBS_PERMISSION of 0 denies, a 1 gives
                    // 2, and a row with no WBS_USERS entry is denied with the WBS message.
                    if (iObjectType == CSecurity.SecurityObjectType.WorkBreakdownStructure && rdsUserRights.Tables.Count > 1 && rdsUserRights.Tables[1].Rows.Count > 0)
                    {
                        System.Data.DataRow[] rows1 = null;
                        foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
                        {
                            rows1 = rdsUserRights.Tables[1].Select("WBS_ID =" + System.Convert.ToInt32(drRow["OBJECT_ID"].ToString()));
                            if (rows1.Length > 0)
                            {
                                if (rows1[0]["WBS_PERMISSION"].ToString().Length > 0 && System.Convert.ToInt32(rows1[0]["WBS_PERMISSION"].ToString()) == 0)
                                {
                                    drRow["OBJECT_PERMISSION"] = 0;
                                    drRow["SEC_MESSAGE"] = "You do not have edit security permission in this WBS.";
                                }
                                else if (rows1[0]["WBS_PERMISSION"].ToString().Length > 0 && System.Convert.ToInt32(rows1[0]["WBS_PERMISSION"].ToString()) == 1)
                                {
                                    drRow["OBJECT_PERMISSION"] = 2;
                                }
                            }
                            else
                            {
                                drRow["OBJECT_PERMISSION"] = 0;
                                drRow["SEC_MESSAGE"] = "You do not have edit security permission in this WBS.";
                            }

                            rows1 = null;
                        }
                    }
                }
            }
            finally
            {
                dbMgr = null;
                sbSQL = null;
                rdsUserRights = null;
            }
        }

        /// <summary>
        /// Checking document Object securities
        /// </summary>
        /// <param name="iObjectType">Object Type</param>
        /// <param name="iObjectAccess">Object Access</param>
        /// <param name="sLoginName">The login name</param>
        /// <param name="rdsObjectAccess">Object Access dataset</param>
        private void SM_DocumentObjectSecurity(ref System.Data.DataSet rdsObjectAccess, CSecurity.SecurityObjectType iObjectType, string sLoginName, CSecurity.SecurityAccess iObjectAccess)
        {
            string sSelectColumnName = string.Empty;
            var sNoPermissionMessage = string.Empty;
            var sObjectIds = string.Empty;
            var sObjectFilter = string.Empty;
            var rdsUserRights = new System.Data.DataSet();
            int iRights = -1;
            int iPermission = -1;
            int iGroupPermission = -1;
            string sForViewOrEditColumn = string.Empty;
            string sForViewOrEditMessage = string.Empty;
            CDBManager dbMgr = null;
            System.Text.StringBuilder sbSQL = null;
            try
            {
                dbMgr = new CDBManager();
                if (rdsObjectAccess == null || rdsObjectAccess.Tables.Count < 1 || rdsObjectAccess.Tables[0].Rows.Count < 1)
                {
                    return;
                }

                if (rdsObjectAccess.Tables[0].Rows.Count > 0)
                {
                    var arrRows = rdsObjectAccess.Tables[0].Select("OBJECT_ID = -1");
                    if (arrRows.Length > 0)
                    {
                        return;
                    }

                    arrRows = null;
                }

                // SM_ResolveSecurityAccess receives sSelectColumnName and sNoPermissionMessage by
                // ref. The column it leaves is what both queries select. If it leaves the column
                // empty, the method returns below before any query runs.
                this.SM_ResolveSecurityAccess(iObjectType, CSecurity.SecurityAccessType.Object, iObjectAccess, CSecurity.TypeOfSecurity.Object, ref rdsObjectAccess, sLoginName, ref sSelectColumnName, ref sNoPermissionMessage);

                // Checking Associated tables
                if (rdsObjectAccess.Tables[0].Rows.Count > 1)
                {
                    // Empty ids are skipped, so the list holds no empty element.
                    foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
                    {
                        // A row whose OBJECT_ID is empty leaves the list empty, so the next row
                        // starts the list again.
                        if (sObjectIds == string.Empty)
                        {
                            sObjectIds = SM_ToSqlInteger(drRow["OBJECT_ID"].ToString());
                        }
                        else if (drRow["OBJECT_ID"].ToString().Length > 0)
                        {
                            sObjectIds = sObjectIds + "," + SM_ToSqlInteger(drRow["OBJECT_ID"].ToString());
                        }
                    }

                    if (sObjectIds.Length > 0)
                    {
                        // For example, ids 3 and 8 give " AND OBJECT_ID in(3,8)". With no ids the
                        // filter stays empty, and the queries cover every object of this type for
                        // the login.
                        sObjectFilter = " AND OBJECT_ID in(" + sObjectIds + ")";
                    }
                }
                else if (rdsObjectAccess.Tables[0].Rows.Count == 1)
                {
                    sObjectIds = SM_ToSqlInteger(rdsObjectAccess.Tables[0].Rows[0]["OBJECT_ID"].ToString());
                    if (sObjectIds.Length > 0)
                    {
                        // A single row with id 3 gives " AND OBJECT_ID=3".
                        sObjectFilter = " AND OBJECT_ID=" + sObjectIds;
                    }
                }

                if (sSelectColumnName.Length == 0)
                {
                    return;
                }

                sbSQL = new System.Text.StringBuilder();
                // The first query reads the user's own grants from SEC_OBJECT_USER, joined through
                // DOC_INFO to GENEALOGY for the GENEALOGY_STRING. The login is compared
                // upper-cased on both sides, so case differences do not matter.
                sbSQL.Append("SELECT " + sSelectColumnName + ",OBJECT_ID,GENEALOGY.GENEALOGY_STRING FROM  SEC_OBJECT_USER ");
                sbSQL.Append(" INNER JOIN DOC_INFO ON DOC_INFO.IDOC_ID = SEC_OBJECT_USER.OBJECT_ID");
                sbSQL.Append(" INNER JOIN GENEALOGY on GENEALOGY.GENO_KEY = DOC_INFO.GENO_KEY ");
                sbSQL.Append(" WHERE UPPER(LOGIN_NAME) = '" + CTools.CompileSQL(sLoginName.ToUpper()) + "'");
                sbSQL.Append(" AND OBJECT_TYPE = " + (int)iObjectType + " " + sObjectFilter + " ");

                // Checking Associated group tables
                sbSQL.Append(" ;SELECT  " + sSelectColumnName + ",OBJECT_ID,GENEALOGY.GENEALOGY_STRING  FROM ");
                // The second statement, after the semicolon, reads grants made to the user's
                // groups through USERS_IN_GROUP with the same type and id filter. Its rows are
                // read below as table 1 of the result.
                sbSQL.Append(" SEC_OBJECT_USER_GRP INNER JOIN USERS_IN_GROUP ON  ");
                sbSQL.Append(" SEC_OBJECT_USER_GRP.USER_GROUP_ID = USERS_IN_GROUP.GROUP_CODE ");
                sbSQL.Append(" INNER JOIN DOC_INFO ON DOC_INFO.IDOC_ID = SEC_OBJECT_USER_GRP.OBJECT_ID");
                sbSQL.Append(" INNER JOIN GENEALOGY on GENEALOGY.GENO_KEY = DOC_INFO.GENO_KEY ");
                sbSQL.Append(" WHERE UPPER(USERS_IN_GROUP.LOGIN_NAME) ='" + CTools.CompileSQL(sLoginName.ToUpper()) + "'");
                sbSQL.Append(" AND OBJECT_TYPE = " + (int)iObjectType + " " + sObjectFilter);
                if (sbSQL != null && sbSQL.Length > 0)
                {
                    rdsUserRights = dbMgr.GetData(sbSQL.ToString());
                }

                sbSQL = null;
                // There are three outcomes. If user grants were found, each row is matched to
                // them. If table 0 came back empty, every row is set to 2 in the next branch. If
                // there is no usable result, neither branch runs.
                if (rdsUserRights != null && rdsUserRights.Tables.Count > 0 && rdsUserRights.Tables[0].Rows.Count > 0)
                {
                    System.Data.DataRow[] rows = null;

                    foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
                    {
                        if (drRow["OBJECT_ID"].ToString().Length > 0)
                        {
                            iPermission = -1;
                            // Rows that carry OBJECT_RIGHTS use a column and message chosen per
                            // row by SM_ColumnCreationForViewOrEdit from that rights value. Other
                            // rows use sSelectColumnName and sNoPermissionMessage.
                            if (drRow["OBJECT_ID"].ToString().Length > 0 && drRow.Table.Columns.Contains("OBJECT_RIGHTS"))
                            {
                                iRights = -1;
                                sForViewOrEditColumn = string.Empty;
                                sForViewOrEditMessage = string.Empty;
                                if (drRow["OBJECT_RIGHTS"].ToString().Length > 0)
                                {
                                    // iRights stays -1 when OBJECT_RIGHTS is empty. A non-numeric
                                    // value makes TryParse set it to 0.
                                    int.TryParse(drRow["OBJECT_RIGHTS"].ToString(), out iRights);
                                }

                                this.SM_ColumnCreationForViewOrEdit(iObjectType, iObjectAccess, iRights, ref sForViewOrEditColumn, ref sForViewOrEditMessage, CSecurity.SecurityAccessType.Object);
                                rows = rdsUserRights.Tables[0].Select("OBJECT_ID=" + System.Convert.ToInt32(drRow["OBJECT_ID"].ToString()));
                                if (rows.Length > 0 && rows[0].Table.Columns.Contains(sForViewOrEditColumn) && rows[0][sForViewOrEditColumn].ToString().Length > 0)
                                {
                                    // The stored permission is copied as it is, and any value
                                    // other than 1 also writes the view or edit message. For
                                    // example, 0 gives permission 0 with the message, and 1 gives
                                    // permission 1 with SEC_MESSAGE unchanged.
                                    drRow["OBJECT_PERMISSION"] = System.Convert.ToInt32(rows[0][sForViewOrEditColumn].ToString());
                                    drRow["GENEALOGY_STRING"] = rows[0]["GENEALOGY_STRING"];
                                    if (System.Convert.ToInt32(rows[0][sForViewOrEditColumn].ToString()) != 1)
                                    {
                                        drRow["SEC_MESSAGE"] = sForViewOrEditMessage;
                                    }
                                }

                                rows = null;
                            }
                            else if (drRow["OBJECT_ID"].ToString().Length > 0)
                            {
                                // A row without a user grant keeps its current OBJECT_PERMISSION,
                                // so it only reaches the group pass if that value is already 2.
                                rows = rdsUserRights.Tables[0].Select("OBJECT_ID=" + System.Convert.ToInt32(drRow["OBJECT_ID"].ToString()));
                                if (rows.Length > 0 && rows[0].Table.Columns.Contains(sSelectColumnName))
                                {
                                    // A failed parse sets iPermission to 0, and that 0 is
                                    // written as the permission with the denial message.
                                    int.TryParse(rows[0][sSelectColumnName].ToString(), out iPermission);
                                    drRow["OBJECT_PERMISSION"] = iPermission;
                                    drRow["GENEALOGY_STRING"] = rows[0]["GENEALOGY_STRING"];
                                    // Unlike the rights branch, only 0 writes a message here; for
                                    // example, a stored 2 is written with no message.
                                    if (iPermission == 0)
                                    {
                                        drRow["SEC_MESSAGE"] = sNoPermissionMessage;
                                    }
                                }

                                rows = null;
                            }
                        }
                    }
                }
                else if (rdsUserRights != null && rdsUserRights.Tables.Count > 0 && rdsUserRights.Tables[0].Rows.Count < 1)
                {
                    foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
                    {
                        if (drRow.Table.Columns.Contains("OBJECT_RIGHTS"))
                        {
                            iRights = -1;
                            sForViewOrEditColumn = string.Empty;
                            sForViewOrEditMessage = string.Empty;
                            if (drRow["OBJECT_RIGHTS"].ToString().Length > 0)
                            {
                                int.TryParse(drRow["OBJECT_RIGHTS"].ToString(), out iRights);
                            }

                            this.SM_ColumnCreationForViewOrEdit(iObjectType, iObjectAccess, iRights, ref sForViewOrEditColumn, ref sForViewOrEditMessage, CSecurity.SecurityAccessType.Object);
                            // With no user grants at all, every row becomes 2. The group pass
                            // below picks rows up by that value.
                            drRow["OBJECT_PERMISSION"] = 2;
                            drRow["SEC_MESSAGE"] = sForViewOrEditMessage;
                        }
                        else
                        {
                            drRow["OBJECT_PERMISSION"] = 2;
                            drRow["SEC_MESSAGE"] = sNoPermissionMessage;
                        }
                    }
                }

                // The group pass revisits only rows whose OBJECT_PERMISSION is 2, whether that
                // value was set above or was already there on entry.
                if (rdsUserRights != null && rdsUserRights.Tables.Count > 1 && rdsUserRights.Tables[1].Rows.Count > 0)
                {
                    var arrUndecided = rdsObjectAccess.Tables[0].Select("OBJECT_PERMISSION = 2");
                    if (arrUndecided.Length > 0)
                    {
                        System.Data.DataRow[] arrGroupRows;
                        System.Data.DataSet rdsSecurity;
                        System.Data.DataRow[] arrGranted;
                        System.Data.DataRow[] arrDenied;

                        foreach (System.Data.DataRow drRow in arrUndecided)
                        {
                            iGroupPermission = -1;
                            if (drRow["OBJECT_ID"].ToString().Length > 0 && drRow.Table.Columns.Contains("OBJECT_RIGHTS"))
                            {
                                iRights = -1;
                                sForViewOrEditColumn = string.Empty;
                                sForViewOrEditMessage = string.Empty;
                                if (drRow["OBJECT_RIGHTS"].ToString().Length > 0)
                                {
                                    int.TryParse(drRow["OBJECT_RIGHTS"].ToString(), out iRights);
                                }

                                this.SM_ColumnCreationForViewOrEdit(iObjectType, iObjectAccess, iRights, ref sForViewOrEditColumn, ref sForViewOrEditMessage, CSecurity.SecurityAccessType.Object);
                                arrGroupRows = rdsUserRights.Tables[1].Select("OBJECT_ID=" + System.Convert.ToInt32(drRow["OBJECT_ID"].ToString()));
                                // A single group grant decides the row directly. A value that
                                // TryParse cannot read becomes permission 0 with the message.
                                if (arrGroupRows.Length == 1)
                                {
                                    if (arrGroupRows[0].Table.Columns.Contains(sForViewOrEditColumn))
                                    {
                                        int.TryParse(arrGroupRows[0][sForViewOrEditColumn].ToString(), out iGroupPermission);
                                        drRow["OBJECT_PERMISSION"] = iGroupPermission;
                                        drRow["GENEALOGY_STRING"] = arrGroupRows[0]["GENEALOGY_STRING"];
                                        if (iGroupPermission != 1)
                                        {
                                            drRow["SEC_MESSAGE"] = sForViewOrEditMessage;
                                        }
                                    }
                                }
                                else if (arrGroupRows.Length > 1)
                                {
                                    // Several group grants are merged into a scratch DataSet so
                                    // they can be filtered. Any group granting 1 wins, otherwise
                                    // any 0 denies, and otherwise the row stays 2 with the
                                    // message. For example, groups with 0 and 1 give 1 with the
                                    // message cleared.
                                    rdsSecurity = new System.Data.DataSet();
                                    rdsSecurity.Merge(arrGroupRows);
                                    rdsSecurity.AcceptChanges();
                                    if (rdsSecurity.Tables[0].Columns.Contains(sForViewOrEditColumn))
                                    {
                                        arrGranted = rdsSecurity.Tables[0].Select(sForViewOrEditColumn + "= 1");
                                        if (arrGranted.Length == 0)
                                        {
                                            arrDenied = rdsSecurity.Tables[0].Select(sForViewOrEditColumn + "= 0");
                                            if (arrDenied.Length == 0)
                                            {
                                                drRow["OBJECT_PERMISSION"] = 2;
                                                drRow["SEC_MESSAGE"] = sForViewOrEditMessage;
                                            }
                                            else
                                            {
                                                drRow["OBJECT_PERMISSION"] = 0;
                                                drRow["SEC_MESSAGE"] = sForViewOrEditMessage;
                                            }

                                            arrDenied = null;
                                        }
                                        else
                                        {
                                            drRow["OBJECT_PERMISSION"] = 1;
                                            // The genealogy string is taken from the first
                                            // granting group.
                                            drRow["GENEALOGY_STRING"] = arrGranted[0]["GENEALOGY_STRING"];
                                            drRow["SEC_MESSAGE"] = string.Empty;
                                        }

                                        arrGranted = null;
                                    }

                                    rdsSecurity = null;
                                }
                            }
                            else if (drRow["OBJECT_ID"].ToString().Length > 0)
                            {
                                arrGroupRows = rdsUserRights.Tables[1].Select("OBJECT_ID=" + System.Convert.ToInt32(drRow["OBJECT_ID"].ToString()));
                                if (arrGroupRows.Length == 1)
                                {
                                    if (arrGroupRows[0].Table.Columns.Contains(sSelectColumnName))
                                    {
                                        // Same single-grant rule as above, but read from
                                        // sSelectColumnName and paired with sNoPermissionMessage.
                                        int.TryParse(arrGroupRows[0][sSelectColumnName].ToString(), out iGroupPermission);
                                        drRow["GENEALOGY_STRING"] = arrGroupRows[0]["GENEALOGY_STRING"];
                                        drRow["OBJECT_PERMISSION"] = iGroupPermission;
                                        if (iGroupPermission != 1)
                                        {
                                            drRow["SEC_MESSAGE"] = sNoPermissionMessage;
                                        }
                                    }
                                }
                                else if (arrGroupRows.Length > 1)
                                {
                                    // Same grant-wins, then deny, then stay-undecided rule as
                                    // above, using sSelectColumnName. For example, two groups both
                                    // holding 0 give permission 0 with sNoPermissionMessage.
                                    rdsSecurity = new System.Data.DataSet();
                                    rdsSecurity.Merge(arrGroupRows);
                                    rdsSecurity.AcceptChanges();
                                    if (rdsSecurity.Tables[0].Columns.Contains(sSelectColumnName))
                                    {
                                        arrGranted = rdsSecurity.Tables[0].Select(sSelectColumnName + "= 1");
                                        if (arrGranted.Length == 0)
                                        {
                                            arrDenied = rdsSecurity.Tables[0].Select(sSelectColumnName + "= 0");
                                            if (arrDenied.Length == 0)
                                            {
                                                drRow["OBJECT_PERMISSION"] = 2;
                                                drRow["SEC_MESSAGE"] = sNoPermissionMessage;
                                            }
                                            else
                                            {
                                                drRow["OBJECT_PERMISSION"] = 0;
                                                drRow["SEC_MESSAGE"] = sNoPermissionMessage;
                                            }

                                            arrDenied = null;
                                        }
                                        else
                                        {
                                            drRow["OBJECT_PERMISSION"] = 1;
                                            drRow["GENEALOGY_STRING"] = arrGranted[0]["GENEALOGY_STRING"];
                                            drRow["SEC_MESSAGE"] = string.Empty;
                                        }

                                        arrGranted = null;
                                    }
                                }

                                arrGroupRows = null;
                            }
                        }
                    }

                    arrUndecided = null;
                    // Only runs after the group pass, so changes made above without a group result
                    // remain pending in the caller's dataset.
                    rdsObjectAccess.AcceptChanges();
                }
            }
            finally
            {
                dbMgr = null;
                sbSQL = null;
                rdsUserRights = null;
            }
        }

        /// <summary>
        /// Checking genealogy security.
        /// </summary>
        /// <param name="iObjectType">Getting Object Type</param>
        /// <param name="rdsObjectAccess">Getting Dataset as reference.</param>
        /// <param name="sLoginName">Getting login name as a propertie.</param>
        /// <param name="iObjectAccess">Getting object access propertie.</param>
        private void SM_CheckSecuredGenealogySecurity(CSecurity.SecurityObjectType iObjectType, ref System.Data.DataSet rdsObjectAccess, string sLoginName, CSecurity.SecurityAccess iObjectAccess)
        {
            var sTableName = string.Empty;
            var sSecuredColumn = string.Empty;
            // This GetData overload takes a string array, and only element 0 is filled.
            string[] sSecuredGenoQuery = new string[2];
            string sGenoKeyFilter = string.Empty;
            string sGenoKeys = string.Empty;
            var rdsSecuredLevels = new System.Data.DataSet();
            CDBManager dbMgr = null;
            try
            {
                dbMgr = new CDBManager();
                if (rdsObjectAccess == null || rdsObjectAccess.Tables.Count < 1 || rdsObjectAccess.Tables[0].Rows.Count < 1)
                {
                    return;
                }

                if (rdsObjectAccess.Tables[0].Rows.Count > 0)
                {
                    System.Data.DataRow[] rows = rdsObjectAccess.Tables[0].Select("OBJECT_ID= -1");
                    if (rows.Length > 0)
                    {
                        return;
                    }

                    rows = null;
                }

                System.Data.DataRow[] arrRows;
                // Only Documents sets a table and a secured column. For any other type the check
                // before the query fails, and no row is changed.
                if (iObjectType == CSecurity.SecurityObjectType.Documents)
                {
                    sTableName = "DP_LEVEL_DOC";
                    sSecuredColumn = "SEC_GENO_WF_RES";
                }

                // With one row, an empty GENO_KEY yields an empty key, no filter and no query.
                if (rdsObjectAccess.Tables[0].Rows.Count == 1)
                {
                    // GENO_KEY is the value SM_IsObjectHavingGenealogy copies onto each row.
                    sGenoKeys = SM_ToSqlInteger(rdsObjectAccess.Tables[0].Rows[0]["GENO_KEY"].ToString());
                    if (sGenoKeys.Length > 0)
                    {
                        sGenoKeyFilter = " WHERE GENO_KEY = " + sGenoKeys;
                    }
                }
                else if (rdsObjectAccess.Tables[0].Rows.Count > 1)
                {
                    // Empty GENO_KEY values are skipped while the list is built and when results
                    // are written back.
                    foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
                    {
                        if (sGenoKeys.Length == 0)
                        {
                            sGenoKeys = SM_ToSqlInteger(drRow["GENO_KEY"].ToString());
                        }
                        else if (drRow["GENO_KEY"].ToString().Length > 0)
                        {
                            sGenoKeys = sGenoKeys + "," + SM_ToSqlInteger(drRow["GENO_KEY"].ToString());
                        }
                    }

                    // For example, keys 11 and 14 give " WHERE GENO_KEY in(11,14)".
                    if (sGenoKeys.Length > 0)
                    {
                        sGenoKeyFilter = " WHERE GENO_KEY in(" + sGenoKeys + ")";
                    }
                }

                if (sGenoKeyFilter.Length > 0 && sTableName.Length > 0 && sSecuredColumn.Length > 0)
                {
                    // For example, key 11 gives "SELECT SEC_GENO_WF_RES,GENO_KEY FROM DP_LEVEL_DOC
                    // WHERE GENO_KEY = 11".
                    sSecuredGenoQuery[0] = "SELECT " + sSecuredColumn + ",GENO_KEY FROM " + sTableName + sGenoKeyFilter;
                    rdsSecuredLevels = dbMgr.GetData(sSecuredGenoQuery);
                    sSecuredGenoQuery = null;
                    // When no levels are found, the method returns and every SECURE_GENO stays as
                    // it was.
                    if (rdsSecuredLevels == null || rdsSecuredLevels.Tables.Count < 1 || rdsSecuredLevels.Tables[0].Rows.Count < 1)
                    {
                        return;
                    }

                    arrRows = null;
                    foreach (System.Data.DataRow drRow in rdsObjectAccess.Tables[0].Rows)
                    {
                        if (drRow["GENO_KEY"].ToString().Length > 0)
                        {
                            // Each non-empty key is parsed again to build a filter such as
                            // "GENO_KEY =11". Rows with no matching level keep their SECURE_GENO.
                            arrRows = rdsSecuredLevels.Tables[0].Select("GENO_KEY =" + System.Convert.ToInt32(drRow["GENO_KEY"].ToString()));
                            if (arrRows.Length > 0 && arrRows[0].Table.Columns.Contains(sSecuredColumn))
                            {
                                // The first match wins; a level without the flag leaves
                                // SECURE_GENO null.
                                drRow["SECURE_GENO"] = arrRows[0][sSecuredColumn];
                            }
                        }

                        arrRows = null;
                    }
                }
            }
            finally
            {
                dbMgr = null;
                sSecuredGenoQuery = null;
                rdsSecuredLevels = null;
            }
        }

        /// <summary>
        /// Converts a key value to its integer text form for use in a query.
        /// </summary>
        /// <param name="sValue">Key value as text</param>
        /// <returns>Integer text, or an empty string for an empty value.</returns>
        private static string SM_ToSqlInteger(string sValue)
        {
            // An empty value comes back as is, so callers can test Length to skip missing ids. A
            // DBNull cell's ToString is empty, so it lands here too.
            if (sValue.Length == 0)
            {
                return sValue;
            }

            // Parsing and reprinting in invariant culture means only integer text is placed in the
            // SQL. For example, " 42" or "+42" becomes "42". Non-numeric text throws
            // FormatException, and a value beyond Int32 throws OverflowException.
            return System.Convert.ToInt32(sValue).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
