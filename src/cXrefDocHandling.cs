/*
 * Records the cross-reference links between a source document revision and the external files it
 * references, using the DOC_INFO_LINKS, DOC_INFO_LINKS_LOCATIONS and DOC_INFO_LINKS_VERSIONS
 * tables. Create_Relation is the main entry point. When CREATION_DATA.MODE is 1, it first calls
 * CreateXref_Detail_Table to compare the incoming FILES rows with links already stored for the
 * main document, and queues deletes for the stored links that are gone. It then queues link and
 * location inserts for first-level required files and sends the whole batch in one call at the
 * end. InsertXrefVersions separately stores the version numbers of the source and linked
 * documents. All database access goes through the one CDBManager field.
 */
using System;
using WrenchSrvShared;
using System.Data;
using System.Collections;
using System.Collections.Generic;

namespace WrenchBizLogic
{
    public class cXrefDocHandling
    {
        /// <summary>
        /// Expects oDsXrefs to hold a FILES table and oDsDocDetails to hold CREATION_DATA and
        /// SOURCE_DATA, reading only the first row of each of the latter two. Warnings are appended
        /// to rlMsg while processing continues. Every exception propagates to the caller. Because
        /// SQL is only collected until the end, a throw anywhere before the save step writes
        /// nothing to the database.
        /// </summary>
        public void Create_Relation(DataSet oDsXrefs, DataSet oDsDocDetails, bool bClearXrefPath, ref List<string> rlMsg)
        {
            DataRow[] oDrFiles = null;
            string sSQL = string.Empty;

            ArrayList alSQL = new ArrayList();

            // Left empty on purpose so that CreateXref_Detail_Table sees no tables and builds
            // FILE_LINK_LIST, DELETED_LIST and DB_LINK_LIST itself.
            DataSet oDsXrefDetails = new DataSet();
            // In-memory (IDOC_ID, X_IDOC_ID) pair table that is consulted before each link insert;
            // a pair present here suppresses that insert.
            DataTable oTbOutput = new DataTable();
            DataColumn odcOutput = new DataColumn("IDOC_ID", typeof(System.Int32));
            oTbOutput.Columns.Add(odcOutput);
            odcOutput = new DataColumn("X_IDOC_ID", typeof(System.Int32));
            oTbOutput.Columns.Add(odcOutput);
            oTbOutput.AcceptChanges();

            try
            {
                #region Validate

                if (oDsXrefs == null || oDsXrefs.Tables.Count == 0 || oDsXrefs.Tables["FILES"].Rows.Count == 0 || oDsDocDetails == null || oDsDocDetails.Tables.Count == 0 || oDsDocDetails.Tables["CREATION_DATA"].Rows.Count == 0)
                {
                    throw new Exception("Incomplete data.");
                }

                #endregion

                // Unsaved required files only produce a warning, whose text keeps the <STACKTRACE>
                // prefix. Their rows still reach the insert step, where a non-positive IDOC_ID
                // makes them skipped.
                oDrFiles = oDsXrefs.Tables["FILES"].Select("WRENCH_STATUS = 0 AND REQUIRED = 1");
                if (oDrFiles.Length > 0)
                {
                    rlMsg.Add("<STACKTRACE>Some of the connected external links are not yet saved in Wrench, Please try to save it and proceed");
                }

                // Only MODE 1 clears existing links and locations before re-inserting; any other
                // mode only adds.
                if (Convert.ToInt32(oDsDocDetails.Tables["CREATION_DATA"].Rows[0]["MODE"].ToString()) == 1)
                {
                    CreateXref_Detail_Table(oDsXrefs, ref oDsXrefDetails, oDsDocDetails);

                    // In mode 1, Tables[1] is DELETED_LIST: links stored for the main document
                    // whose IDOC_ID no longer matches any current FILES row. Each one gets a
                    // delete queued against the source revision.
                    if (oDsXrefDetails != null && oDsXrefDetails.Tables.Count > 0 && oDsXrefDetails.Tables[1].Rows.Count > 0)
                    {
                        foreach (DataRow dr in oDsXrefDetails.Tables[1].Rows)
                        {
                            sSQL = "DELETE FROM DOC_INFO_LINKS WHERE IDOC_ID = " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IDOC_ID"].ToString()) + " AND REVISION_NO = " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IREV_NO"].ToString()) + " AND X_IDOC_ID = " + Convert.ToInt32(dr["IDOC_ID"].ToString()) + " AND X_REVISION_NO = " + Convert.ToInt32(dr["REVISION_NO"].ToString());
                            alSQL.Add(sSQL);
                        }
                    }

                    // Links to the current first-level files are deleted as well. Without this,
                    // the IF NOT EXISTS guard on the later inserts would keep the old row, along
                    // with its old MATERIAL and QUANTITY, instead of writing the new values.
                    oDrFiles = oDsXrefs.Tables["FILES"].Select("IS_FIRST_LEVEL = 1");
                    if (oDrFiles.Length > 0)
                    {
                        foreach (DataRow dr in oDrFiles)
                        {
                            sSQL = "DELETE FROM DOC_INFO_LINKS WHERE IDOC_ID = " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IDOC_ID"].ToString()) + " AND REVISION_NO = " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IREV_NO"].ToString()) + " AND X_IDOC_ID = " + Convert.ToInt32(dr["IDOC_ID"].ToString()) + " AND X_REVISION_NO = " + Convert.ToInt32(dr["REVISION_NO"].ToString());
                            alSQL.Add(sSQL);
                        }
                    }

                    // Every location row of the source revision is removed. The non-root files are
                    // re-added below.
                    sSQL = "DELETE FROM DOC_INFO_LINKS_LOCATIONS WHERE IDOC_ID = " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IDOC_ID"].ToString()) + " AND REVISION_NO = " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IREV_NO"].ToString());
                    alSQL.Add(sSQL);
                }

                // At least one first-level required file is mandatory; otherwise the message-less
                // exception below is thrown before anything has been executed.
                oDrFiles = oDsXrefs.Tables["FILES"].Select("IS_FIRST_LEVEL = 1 AND REQUIRED = 1");
                if (oDrFiles.Length > 0)
                {
                    sSQL = string.Empty;
                    foreach (DataRow dr in oDrFiles)
                    {
                        // QUANTITY is optional as a column and per row. When it is missing or
                        // DBNull, the link is inserted without MATERIAL and QUANTITY.
                        if ((oDrFiles[0].Table.Columns.Contains("QUANTITY")) && (dr["QUANTITY"] != DBNull.Value))
                        {
                            if ((oTbOutput.Select("IDOC_ID = " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IDOC_ID"].ToString()) + " AND  X_IDOC_ID = " + Convert.ToInt32(dr["IDOC_ID"].ToString())).Length <= 0) && Convert.ToInt32(dr["IDOC_ID"].ToString()) > 0)
                            {
                                // Example: with source IDOC_ID 10 and IREV_NO 2, and a file row
                                // with IDOC_ID 55 and REVISION_NO 1, this yields "IF NOT
                                // EXISTS(SELECT * FROM DOC_INFO_LINKS WHERE IDOC_ID = 10 AND
                                // REVISION_NO = 2 AND X_IDOC_ID = 55 AND X_REVISION_NO = 1) "
                                // followed by the INSERT. Rerunning the batch therefore adds no
                                // duplicate.
                                sSQL = "IF NOT EXISTS(SELECT * FROM DOC_INFO_LINKS WHERE IDOC_ID = " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IDOC_ID"].ToString()) + " AND REVISION_NO = " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IREV_NO"].ToString()) + " AND X_IDOC_ID = " + Convert.ToInt32(dr["IDOC_ID"].ToString()) + " AND X_REVISION_NO = " + Convert.ToInt32(dr["REVISION_NO"].ToString()) + ") ";
                                sSQL = sSQL + "INSERT INTO DOC_INFO_LINKS (IDOC_ID, REVISION_NO, X_IDOC_ID, X_REVISION_NO,MATERIAL,QUANTITY) VALUES (" + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IDOC_ID"].ToString()) + ", " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IREV_NO"].ToString()) + ", " + Convert.ToInt32(dr["IDOC_ID"].ToString()) + ", " + Convert.ToInt32(dr["REVISION_NO"].ToString()) + ",'" + CTools.CompileSQL(dr["MATERIAL"].ToString()) + "', " + Convert.ToInt32(dr["QUANTITY"].ToString()) + ")";
                            }
                        }
                        else
                        {
                            if ((oTbOutput.Select("IDOC_ID = " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IDOC_ID"].ToString()) + " AND  X_IDOC_ID = " + Convert.ToInt32(dr["IDOC_ID"].ToString())).Length <= 0) && Convert.ToInt32(dr["IDOC_ID"].ToString()) > 0)
                            {
                                sSQL = "IF NOT EXISTS(SELECT * FROM DOC_INFO_LINKS WHERE IDOC_ID = " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IDOC_ID"].ToString()) + " AND REVISION_NO = " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IREV_NO"].ToString()) + " AND X_IDOC_ID = " + Convert.ToInt32(dr["IDOC_ID"].ToString()) + " AND X_REVISION_NO = " + Convert.ToInt32(dr["REVISION_NO"].ToString()) + ") ";
                                sSQL = sSQL + "INSERT INTO DOC_INFO_LINKS (IDOC_ID, REVISION_NO, X_IDOC_ID, X_REVISION_NO) VALUES (" + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IDOC_ID"].ToString()) + ", " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IREV_NO"].ToString()) + ", " + Convert.ToInt32(dr["IDOC_ID"].ToString()) + ", " + Convert.ToInt32(dr["REVISION_NO"].ToString()) + ")";
                            }
                        }

                        // sSQL is reset before the loop and after every row, so a row skipped by
                        // the guards above contributes nothing.
                        if (sSQL.Length > 0)
                        {
                            alSQL.Add(sSQL);
                        }
                        sSQL = string.Empty;
                    }
                }
                else
                {
                    throw new Exception();
                }

                // Locations are written only for first-level required rows with IS_ROOT 0. Having
                // none throws, again before any SQL runs.
                oDrFiles = oDsXrefs.Tables["FILES"].Select("IS_ROOT = 0 AND REQUIRED = 1 AND IS_FIRST_LEVEL = 1");
                if (oDrFiles.Length > 0)
                {
                    foreach (DataRow dr in oDrFiles)
                    {
                        // The per-file delete precedes the insert, so a file name ends up with at
                        // most the one location this batch inserts.
                        sSQL = "DELETE FROM DOC_INFO_LINKS_LOCATIONS WHERE IDOC_ID = " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IDOC_ID"].ToString()) + " AND REVISION_NO = " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IREV_NO"].ToString()) + " AND LINK_FILE_NAME = '" + CTools.CompileSQL(dr["FILE_NAME"].ToString()) + "'";
                        alSQL.Add(sSQL);
                        // When bClearXrefPath is set, the stored location is the bare FILE_NAME;
                        // otherwise it is the file's FILE_PATH.
                        if (bClearXrefPath)
                        {
                            sSQL = "INSERT INTO DOC_INFO_LINKS_LOCATIONS (IDOC_ID, REVISION_NO, LINK_FILE_NAME, LINK_FILE_LOCATION) VALUES (" + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IDOC_ID"].ToString()) + ", " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IREV_NO"].ToString()) + ", '" + CTools.CompileSQL(dr["FILE_NAME"].ToString()) + "', '" + CTools.CompileSQL(dr["FILE_NAME"].ToString()) + "')";
                        }
                        else
                        {
                            sSQL = "INSERT INTO DOC_INFO_LINKS_LOCATIONS (IDOC_ID, REVISION_NO, LINK_FILE_NAME, LINK_FILE_LOCATION) VALUES (" + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IDOC_ID"].ToString()) + ", " + Convert.ToInt32(oDsDocDetails.Tables["SOURCE_DATA"].Rows[0]["IREV_NO"].ToString()) + ", '" + CTools.CompileSQL(dr["FILE_NAME"].ToString()) + "', '" + CTools.CompileSQL(dr["FILE_PATH"].ToString()) + "')";
                        }

                        // Only the insert is de-duplicated. Two rows with the same name and
                        // location produce one insert, although the delete is queued for each.
                        if (!alSQL.Contains(sSQL))
                        {
                            alSQL.Add(sSQL);
                        }
                    }
                }
                else
                {
                    throw new Exception();
                }

                #region Save into DB

                // The statements go to ExecuteSQL as one array in queued order: mode-1 deletes
                // first, then link inserts, then location deletes and inserts.
                if (alSQL.Count > 0)
                {
                    string[] sSQLs = new string[alSQL.Count];
                    alSQL.CopyTo(sSQLs);
                    oDBManager.ExecuteSQL(sSQLs);
                }

                #endregion

            }
            finally
            {
                // There is no catch block, so this finally only drops the row reference;
                // exceptions still reach the caller.
                oDrFiles = null;
            }
        }

        /// <summary>
        /// Builds or refreshes oDsLinks. Table 0 (FILE_LINK_LIST) is a copy of FILES enriched with
        /// document data found by link name. In mode 1, the method also adds DELETED_LIST, holding
        /// the stored links absent from FILES, and DB_LINK_LIST, holding all stored links. Both
        /// come from MAIN_IDOC_ID and MAIN_IREV_NO in CREATION_DATA.
        /// </summary>
        public void CreateXref_Detail_Table(DataSet oDsXrefs, ref DataSet oDsLinks, DataSet oDsDocumentDetails)
        {
            string[] sSQL = null;

            if (oDsXrefs == null || oDsXrefs.Tables.Count == 0)
            {
                throw new Exception("Selected file does not have any xrefs");
            }

            if (oDsDocumentDetails == null || oDsDocumentDetails.Tables.Count == 0 || oDsDocumentDetails.Tables["CREATION_DATA"].Rows.Count == 0)
            {
                throw new Exception("Incomplete document details.");
            }

            // MODE 0 needs at least one FILES row and runs one query. Any other MODE allocates
            // room for a second query.
            if (Convert.ToInt32(oDsDocumentDetails.Tables["CREATION_DATA"].Rows[0]["MODE"].ToString()) == 0)
            {
                if (oDsXrefs.Tables["FILES"].Rows.Count == 0)
                {
                    throw new Exception("Selected file does not have any xrefs");
                }
                sSQL = new string[1];
            }
            else
            {                
                // With no FILES rows, a non-zero mode proceeds only if links are already stored
                // for the main document. If the existence check itself fails, it returns false and
                // this throws.
                if ((oDsXrefs.Tables["FILES"].Rows.Count == 0) && (!IsXrefsExistsInDB(Convert.ToInt32(oDsDocumentDetails.Tables["CREATION_DATA"].Rows[0]["MAIN_IDOC_ID"].ToString()), (Convert.ToInt32(oDsDocumentDetails.Tables["CREATION_DATA"].Rows[0]["MAIN_IREV_NO"].ToString())))))
                {
                    throw new Exception("Selected file does not have any xrefs");
                }
                sSQL = new string[2];
            }

            string sFileList = string.Empty;
            foreach (DataRow dr in oDsXrefs.Tables["FILES"].Rows)
            {
                // Each file adds one OR term. Example: a name "a.dwg" that CompileSQL leaves
                // unchanged adds " OR DOC_INFO.LINK_NAME = 'A.DWG'".
                sFileList = sFileList + " OR DOC_INFO.LINK_NAME = '" + CTools.CompileSQL(dr["FILE_NAME"].ToString()).ToUpper() + "'";
            }

            // The fixed IDOC_ID = -999 condition gives the appended OR terms a clause to attach
            // to, so the WHERE stays valid even when FILES is empty.
            sSQL[0] = "SELECT DOC_INFO.IDOC_ID, DOC_INFO.DOC_NO, DOC_INFO.REVISION_NO, DOC_INFO.USER_REV_NO, DOC_INFO.DOC_DESCRIPTION, DOC_INFO.LINK_NAME, DOC_INFO.ORIGINAL_F_NAME, DOC_INFO.SHEET_NO,DOC_INFO.GENO_KEY,GENEALOGY.GENEALOGY_STRING, DOC_SIZE_MSTR.SHT_SIZE, DOC_SIZE_MSTR.SHT_DESC FROM DOC_INFO LEFT OUTER JOIN GENEALOGY ON DOC_INFO.GENO_KEY = GENEALOGY.GENO_KEY LEFT JOIN DOC_SIZE_MSTR ON DOC_SIZE_MSTR.SHT_SIZE = DOC_INFO.SHEET_SIZE WHERE DOC_INFO.IDOC_ID = -999 " + sFileList + " ORDER BY DOC_NO";

            if (Convert.ToInt32(oDsDocumentDetails.Tables["CREATION_DATA"].Rows[0]["MODE"].ToString()) == 1)
            {
                // Stored links of the main document, taken from DOC_INFO and, via UNION, from
                // DOC_INFO_REV. The second half inner-joins GENEALOGY, so revision rows without a
                // genealogy match are left out.
                sSQL[1] = "SELECT DOC_INFO.IDOC_ID, DOC_INFO.REVISION_NO, DOC_INFO.DOC_NO, DOC_INFO.USER_REV_NO, DOC_INFO.DOC_DESCRIPTION, DOC_INFO.LINK_NAME, DOC_INFO.ORIGINAL_F_NAME, DOC_INFO.SHEET_NO, DOC_INFO.GENO_KEY,GENEALOGY.GENEALOGY_STRING, DOC_SIZE_MSTR.SHT_SIZE, DOC_SIZE_MSTR.SHT_DESC FROM DOC_INFO LEFT OUTER JOIN GENEALOGY ON DOC_INFO.GENO_KEY = GENEALOGY.GENO_KEY INNER JOIN DOC_INFO_LINKS ON DOC_INFO.IDOC_ID = DOC_INFO_LINKS.X_IDOC_ID AND DOC_INFO.REVISION_NO = DOC_INFO_LINKS.X_REVISION_NO LEFT JOIN DOC_SIZE_MSTR ON DOC_INFO.SHEET_SIZE = DOC_SIZE_MSTR.SHT_SIZE WHERE DOC_INFO_LINKS.IDOC_ID = " + Convert.ToInt32(oDsDocumentDetails.Tables["CREATION_DATA"].Rows[0]["MAIN_IDOC_ID"].ToString()) + " AND DOC_INFO_LINKS.REVISION_NO = " + Convert.ToInt32(oDsDocumentDetails.Tables["CREATION_DATA"].Rows[0]["MAIN_IREV_NO"].ToString()) + " UNION SELECT DOC_INFO_REV.IDOC_ID, DOC_INFO_REV.REVISION_NO, DOC_INFO_REV.DOC_NO, DOC_INFO_REV.USER_REV_NO, DOC_INFO_REV.DOC_DESCRIPTION, DOC_INFO_REV.LINK_NAME, DOC_INFO_REV.ORIGINAL_F_NAME, DOC_INFO_REV.SHEET_NO, DOC_INFO_REV.GENO_KEY,GENEALOGY.GENEALOGY_STRING , DOC_SIZE_MSTR.SHT_SIZE, DOC_SIZE_MSTR.SHT_DESC FROM DOC_INFO_REV INNER JOIN GENEALOGY ON DOC_INFO_REV.GENO_KEY = GENEALOGY.GENO_KEY INNER JOIN DOC_INFO_LINKS ON DOC_INFO_REV.IDOC_ID = DOC_INFO_LINKS.X_IDOC_ID AND DOC_INFO_REV.REVISION_NO = DOC_INFO_LINKS.X_REVISION_NO LEFT JOIN DOC_SIZE_MSTR ON DOC_INFO_REV.SHEET_SIZE = DOC_SIZE_MSTR.SHT_SIZE WHERE  DOC_INFO_LINKS.IDOC_ID = " + Convert.ToInt32(oDsDocumentDetails.Tables["CREATION_DATA"].Rows[0]["MAIN_IDOC_ID"].ToString()) + " AND DOC_INFO_LINKS.REVISION_NO = " + Convert.ToInt32(oDsDocumentDetails.Tables["CREATION_DATA"].Rows[0]["MAIN_IREV_NO"].ToString());
            }

            DataSet oDsXrefsDBDetails = new DataSet();
            // The code reads the first query's result as Tables[0] and, in mode 1, the second
            // query's result as Tables[1].
            oDsXrefsDBDetails = oDBManager.GetData(sSQL);

            if (oDsXrefsDBDetails == null || oDsXrefsDBDetails.Tables.Count == 0)
            {
                throw new Exception("Failed to read linking information");
            }

            #region Prepare DataSet (if not exists)

            // A caller-supplied DataSet that already has tables is reused unchanged. Its Tables[0]
            // must then already contain the extra columns written below.
            if (oDsLinks == null || oDsLinks.Tables.Count == 0)
            {
                oDsLinks = new DataSet();
                oDsLinks.Tables.Add(oDsXrefs.Tables["FILES"].Copy());

                oDsLinks.Tables[0].Columns.Add("DOC_NO", typeof(string));
                oDsLinks.Tables[0].Columns.Add("USER_REV_NO", typeof(string));
                oDsLinks.Tables[0].Columns.Add("DOC_DESCRIPTION", typeof(string));
                oDsLinks.Tables[0].Columns.Add("SHEET_NO", typeof(string));
                oDsLinks.Tables[0].Columns.Add("GENO_KEY", typeof(string));
                oDsLinks.Tables[0].Columns.Add("GENEALOGY_STRING", typeof(string));
                oDsLinks.Tables[0].Columns.Add("SHT_SIZE", typeof(string));
                oDsLinks.Tables[0].Columns.Add("SHT_DESC", typeof(string));

                oDsLinks.Tables[0].TableName = "FILE_LINK_LIST";

                if (Convert.ToInt32(oDsDocumentDetails.Tables["CREATION_DATA"].Rows[0]["MODE"].ToString()) == 1)
                {
                    // The same stored-link rows are copied twice. DELETED_LIST is pruned later,
                    // while DB_LINK_LIST keeps them all.
                    oDsLinks.Tables.Add(oDsXrefsDBDetails.Tables[1].Copy());
                    oDsLinks.Tables[1].TableName = "DELETED_LIST";

                    oDsLinks.Tables.Add(oDsXrefsDBDetails.Tables[1].Copy());
                    oDsLinks.Tables[2].TableName = "DB_LINK_LIST";
                }

                oDsLinks.AcceptChanges();
            }
            #endregion


            #region Get Details for Links from DB

            foreach (DataRow dr in oDsLinks.Tables[0].Rows)
            {
                // Quotes are doubled because the name is embedded in a DataTable filter string.
                // When several DB rows share the link name, the first one supplies the details.
                if (oDsXrefsDBDetails.Tables[0].Select("LINK_NAME = '" + dr["FILE_NAME"].ToString().Replace("'", "''") + "'").Length > 0)
                {
                    DataRow drDBData = oDsXrefsDBDetails.Tables[0].Select("LINK_NAME = '" + dr["FILE_NAME"].ToString().Replace("'", "''") + "'")[0];
                    // WRENCH_STATUS 1 marks a file found in the database. Create_Relation's
                    // warning looks for rows left at 0.
                    dr["WRENCH_STATUS"] = 1;
                    dr["IDOC_ID"] = drDBData["IDOC_ID"];
                    dr["DOC_NO"] = drDBData["DOC_NO"];
                    dr["REVISION_NO"] = drDBData["REVISION_NO"];
                    dr["USER_REV_NO"] = drDBData["USER_REV_NO"];
                    dr["DOC_DESCRIPTION"] = drDBData["DOC_DESCRIPTION"];
                    dr["SHEET_NO"] = drDBData["SHEET_NO"];
                    dr["GENO_KEY"] = drDBData["GENO_KEY"];
                    dr["GENEALOGY_STRING"] = drDBData["GENEALOGY_STRING"];
                    dr["SHT_SIZE"] = drDBData["SHT_SIZE"];
                    dr["SHT_DESC"] = drDBData["SHT_DESC"];
                }
                else
                {
                    // Unmatched files keep their own IDOC_ID and REVISION_NO and get their other
                    // details from the defaults below.
                    dr["WRENCH_STATUS"] = 0;
                }
            }
            oDsLinks.AcceptChanges();

            #endregion

            #region Get Wrench Link Defaults for files not found in DB

            sSQL = new string[1];
            sSQL[0] = "SELECT GENEALOGY.GENEALOGY_STRING,GENEALOGY.GENO_KEY, DOC_SIZE_MSTR.SHT_SIZE, DOC_SIZE_MSTR.SHT_DESC FROM DOC_LINK_DEFAULTS INNER JOIN GENEALOGY ON DOC_LINK_DEFAULTS.GENO_KEY = GENEALOGY.GENO_KEY LEFT JOIN DOC_SIZE_MSTR ON DOC_LINK_DEFAULTS.SHT_SIZE = DOC_SIZE_MSTR.SHT_SIZE";
            DataSet oDsLinkDefaults = new DataSet();
            oDsLinkDefaults = oDBManager.GetData(sSQL);

            if (oDsLinkDefaults == null || oDsLinkDefaults.Tables.Count == 0)
            {
                throw new Exception("Failed to read linking defaults");
            }
            
            // Only the first default row is used. With no default rows, unmatched files keep null
            // detail columns.
            if (oDsLinkDefaults.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in oDsLinks.Tables[0].Rows)
                {
                    // The values come from the row's own FILE_NAME, so an unmatched "a.dwg" gets
                    // DOC_NO and DOC_DESCRIPTION "a.dwg" and SHEET_NO "1".
                    if (Convert.ToInt32(dr["WRENCH_STATUS"].ToString()) != 1)
                    {
                        dr["DOC_NO"] = dr["FILE_NAME"].ToString();
                        dr["DOC_DESCRIPTION"] = dr["FILE_NAME"].ToString();
                        dr["SHEET_NO"] = "1";
                        dr["GENO_KEY"] = oDsLinkDefaults.Tables[0].Rows[0]["GENO_KEY"].ToString();
                        dr["GENEALOGY_STRING"] = oDsLinkDefaults.Tables[0].Rows[0]["GENEALOGY_STRING"].ToString();
                        dr["SHT_SIZE"] = oDsLinkDefaults.Tables[0].Rows[0]["SHT_SIZE"].ToString();
                        dr["SHT_DESC"] = oDsLinkDefaults.Tables[0].Rows[0]["SHT_DESC"].ToString();
                        dr.AcceptChanges();
                    }
                }

                oDsLinks.Tables[0].AcceptChanges();
            }

            #endregion

            #region Create data from DB Which is not detected dynamically during this session

            if (Convert.ToInt32(oDsDocumentDetails.Tables["CREATION_DATA"].Rows[0]["MODE"].ToString()) == 1)
            {
                // Each file row takes DOC_NO, REVISION_NO, DOC_DESCRIPTION and USER_REV_NO from
                // the first stored link with the same IDOC_ID, compared as strings. This overrides
                // the values looked up by name.
                foreach (DataRow dr in oDsLinks.Tables[0].Rows)
                {
                    foreach (DataRow drDeleted in oDsLinks.Tables[1].Rows)
                    {
                        if (dr["IDOC_ID"].ToString().Equals(drDeleted["IDOC_ID"].ToString()))
                        {
                            dr["DOC_NO"] = drDeleted["DOC_NO"];
                            dr["REVISION_NO"] = drDeleted["REVISION_NO"];
                            dr["DOC_DESCRIPTION"] = drDeleted["DOC_DESCRIPTION"];
                            dr["USER_REV_NO"] = drDeleted["USER_REV_NO"];
                            break;
                        }
                    }
                }

                // Stored links whose IDOC_ID also appears among the files are removed from
                // DELETED_LIST. What remains is what Create_Relation deletes.
                for (int i = 0; i < oDsLinks.Tables[1].Rows.Count; i++)
                {
                    sFileList = "IDOC_ID = " + oDsLinks.Tables[1].Rows[i]["IDOC_ID"].ToString();
                    if (oDsLinks.Tables[0].Select(sFileList).Length > 0)
                    {
                        oDsLinks.Tables[1].Rows[i].Delete();
                        // AcceptChanges physically removes the deleted row and shifts later rows
                        // down, so i-- re-examines the same index. Example: with IDs [5,7,9] and
                        // file 7, the row at index 1 is removed, and index 1 then holds 9.
                        oDsLinks.AcceptChanges(); i--;
                        
                    }
                }
                oDsLinks.AcceptChanges();
            }

            #endregion
        }


        /// <summary>
        /// Counts the DOC_INFO_LINKS rows for the given document revision. Any failure, including
        /// the empty-result exception thrown inside, is caught and reported as false.
        /// </summary>
        private bool IsXrefsExistsInDB(int iDocID, int iRevisionNo)
        {
            string[] sSQL;
            string sError = string.Empty;
            DataSet oDsXrefs;
            try
            {
                sSQL = new string[1];
                oDsXrefs = new DataSet();
                sSQL[0] = "SELECT COUNT(*) AS ICOUNT FROM DOC_INFO_LINKS WHERE IDOC_ID = " + iDocID + " AND REVISION_NO = " + iRevisionNo;
                oDsXrefs = oDBManager.GetData(sSQL);

                if (oDsXrefs == null || oDsXrefs.Tables.Count == 0 || oDsXrefs.Tables[0].Rows.Count == 0)
                {
                    throw new Exception("Failed to get linked details");
                }

                return (Convert.ToInt32(oDsXrefs.Tables[0].Rows[0]["ICOUNT"].ToString()) > 0);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the version pairing between the source revision and each first-level required
        /// file in DOC_INFO_LINKS_VERSIONS. It reads SOURCE_DATA's first row and FILES directly,
        /// with no input validation. When there is no such file, it returns without doing anything.
        /// </summary>
        public void InsertXrefVersions(DataSet oDsXrefs, DataSet oDsDocumentDetails)
        {
            DataRow[] oDrFiles = null;
            DataRow[] oDrDoc = null;
            string sDocList = string.Empty;
            string[] sSQL = new string[1];
            string sError = string.Empty;
            DataSet oDsDocDetails = new DataSet();
            int iVersionNo = 0;
            string sSQLQuery = string.Empty;
            System.Collections.ArrayList alSQL = new ArrayList();

            oDrFiles = oDsXrefs.Tables["FILES"].Select("IS_FIRST_LEVEL = 1 AND REQUIRED = 1");
            if (oDrFiles.Length > 0)
            {                
                // The source pair is always included. Example: source 10/2 plus file 55/1 gives "
                // (IDOC_ID =10 AND REVISION_NO =2) OR ( IDOC_ID =55 AND REVISION_NO =1)".
                sDocList = " (IDOC_ID =" + Convert.ToInt32(oDsDocumentDetails.Tables["SOURCE_DATA"].Rows[0]["IDOC_ID"].ToString()) + " AND REVISION_NO =" + Convert.ToInt32(oDsDocumentDetails.Tables["SOURCE_DATA"].Rows[0]["IREV_NO"].ToString()) + ")";

                foreach (DataRow dr in oDrFiles)
                {
                    sDocList = sDocList + " OR ( IDOC_ID =" + Convert.ToInt32(dr["IDOC_ID"].ToString()) + " AND REVISION_NO =" + Convert.ToInt32(dr["REVISION_NO"].ToString()) + ")";
                }

                // sDocList already holds the source pair at this point, so this check passes.
                if (sDocList != "")
                {
                    sSQL[0] = "SELECT IDOC_ID,REVISION_NO,VERSION_NO FROM DOC_INFO WHERE " + sDocList;
                    oDsDocDetails = oDBManager.GetData(sSQL);
                    if (oDsDocDetails != null && oDsDocDetails.Tables.Count > 0 && oDsDocDetails.Tables[0].Rows.Count > 0)
                    {
                        oDrDoc = oDsDocDetails.Tables[0].Select("IDOC_ID = " + Convert.ToInt32(oDsDocumentDetails.Tables["SOURCE_DATA"].Rows[0]["IDOC_ID"].ToString()) + " AND REVISION_NO =" + Convert.ToInt32(oDsDocumentDetails.Tables["SOURCE_DATA"].Rows[0]["IREV_NO"].ToString()));
                        if (oDrDoc.Length > 0)
                        {
                            // If the source revision is not in DOC_INFO, iVersionNo stays 0 and is
                            // still written as the source version.
                            iVersionNo = Convert.ToInt32(oDrDoc[0]["VERSION_NO"].ToString());
                        }

                        oDrFiles = oDsXrefs.Tables["FILES"].Select("IS_FIRST_LEVEL = 1 AND REQUIRED = 1");
                        if (oDrFiles.Length > 0)
                        {
                            foreach (DataRow dr in oDrFiles)
                            {
                                oDrDoc = oDsDocDetails.Tables[0].Select("IDOC_ID = " + Convert.ToInt32(dr["IDOC_ID"].ToString()) + " AND REVISION_NO =" + Convert.ToInt32(dr["REVISION_NO"].ToString()));
                                // Files whose revision has no DOC_INFO row get no version record.
                                if (oDrDoc.Length > 0)
                                {
                                    // This is a plain INSERT without an existence check, so every
                                    // call adds its own set of rows.
                                    sSQLQuery = "INSERT INTO DOC_INFO_LINKS_VERSIONS (IDOC_ID, REVISION_NO,VERSION_NO, X_IDOC_ID, X_REVISION_NO,X_VERSION_NO) VALUES (" + Convert.ToInt32(oDsDocumentDetails.Tables["SOURCE_DATA"].Rows[0]["IDOC_ID"].ToString()) + ", " + Convert.ToInt32(oDsDocumentDetails.Tables["SOURCE_DATA"].Rows[0]["IREV_NO"].ToString()) + ", " + iVersionNo + ","+Convert.ToInt32(dr["IDOC_ID"].ToString()) + ", " + Convert.ToInt32(dr["REVISION_NO"].ToString()) + ", " + Convert.ToInt32(oDrDoc[0]["VERSION_NO"].ToString()) + ")";
                                    alSQL.Add(sSQLQuery);
                                }
                            }

                            if (alSQL.Count > 0)
                            {
                                sSQL = new string[alSQL.Count];
                                alSQL.CopyTo(sSQL);
                                oDBManager.ExecuteSQL(sSQL);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One manager instance per object is shared by every query and batch in the class.
        /// </summary>
        private CDBManager oDBManager = new CDBManager();
    }
}
