/*
 * Builds the SQL text that writes a level's property settings into the DP_LEVEL_PROJECT,
 * DP_LEVEL_TASK, DP_LEVEL_BOM and DP_LEVEL_PART tables, according to an inheritance mode. Each
 * CreateQueryfor method turns a source row into a SET list through CreateColumnsforProperties,
 * trims the trailing comma, and adds one string holding all its statements to the caller's oQuery
 * list. Nothing here runs the updates, but some paths read the database through
 * oDBManager.GetData. From_Parent copies the parent's row onto the object, To_Child pushes the
 * selected row onto each level in rdsLevels, and None writes the selected row onto the object and
 * the rows tied to it through is_modified; From_Parent falls back to None when no usable parent
 * row exists.
 */
using System;
using System.Text;
using WrenchSrvShared;
using System.Collections;
using System.Data.SqlClient;
using System.Data;

namespace WrenchBizLogic
{
    public partial class CSecurity
    {
        /// <summary>
        /// Creates the query for project.
        /// </summary>
        /// <param name="iObjectID">The i object ID.</param>
        /// <param name="iObject_type">Type of the i object.</param>
        /// <param name="iInheritance">The i inheritance.</param>
        /// <param name="oSelectedRow">The o selected row.</param>
        /// <param name="rdsLevels">The RDS levels.</param>
        /// <param name="oQuery">The o query.</param>
        /// <param name="oDBManager">The o DB manager.</param>
        /// <remarks>
        /// Used to save permissions in level_project table
        /// </remarks>
        private void CreateQueryforProject(int iObjectID, int iObject_type, int iInheritance, DataRow oSelectedRow,
                                           DataSet rdsLevels, ref ArrayList oQuery, ref CDBManager oDBManager)
        {
            // Stays null unless a branch builds a non-empty SET list, and the final check then
            // adds nothing to oQuery.
            StringBuilder sbQuery = null;
            // Collects the SET list. CreateColumnsforProperties appends to it rather than
            // replacing it, so it must be empty before each call. The fallback block only runs
            // when the parent branch left it empty.
            string sQuery = string.Empty;
            string[] sbLevelSQL = null;
            DataSet rdsMaxGeno = null;
            // Marks that the From_Parent branch has not yet produced an update. It is raised on
            // entry to that branch and lowered only after the parent's values are written, so a
            // missing parent row lets the None block below run with oSelectedRow instead.
            bool bIsModify = false;
            try
            {
                // inheritance = child
                if (iInheritance == (int)Security_Inheritance.From_Parent)
                {
                    // Raised before the lookup. If there is no parent row, or the parent row has
                    // no writable columns, the fallback stays armed.
                    bIsModify = true;

                    sbLevelSQL = new string[1];
                    // Reads the DP_LEVEL_PROJECT rows of the object's parents in genealogy. Only
                    // the first row returned is used, and there is no ORDER BY, so with several
                    // parents the one chosen follows the database's row order.
                    sbLevelSQL[0] = " select * from DP_LEVEL_PROJECT " +
                                    " where  geno_key in(SELECT parent_geno_key " +
                                    " FROM   genealogy" +
                                    " WHERE  geno_key =" + iObjectID + ")";

                    // The statement goes in a one-element array, and only the first table of the
                    // result is read.
                    rdsMaxGeno = oDBManager.GetData(sbLevelSQL);

                    // These checks guard the Rows[0] reads below. If any check fails, bIsModify
                    // stays true and the fallback runs.
                    if (rdsMaxGeno != null && rdsMaxGeno.Tables.Count > 0 && rdsMaxGeno.Tables[0].Rows.Count > 0)
                    {
                        // Builds the SET list from the parent's row, so the parent's values
                        // overwrite the object's.
                        this.CreateColumnsforProperties(rdsMaxGeno.Tables[0].Rows[0], ref sQuery);

                        if (sQuery.Length > 0)
                        {
                            // Drops the comma left after the last pair, e.g. "A = 1,B = 0,"
                            // becomes "A = 1,B = 0".
                            sQuery = sQuery.Substring(0,sQuery.Length-1);   
                        sbQuery = new StringBuilder();
                        // Targets the object and every row whose is_modified already holds the
                        // object's key, and sets is_modified to the parent's key. Example: for
                        // object 42 with parent 10, rows with geno_key 42 or is_modified 42 take
                        // the parent's values and get is_modified 10.
                        sbQuery.Append("update DP_LEVEL_PROJECT set " + sQuery + 
                                            ",is_modified =" + Convert.ToInt32(rdsMaxGeno.Tables[0].Rows[0]["GENO_KEY"].ToString()) +
                                        " where geno_key =" + iObjectID +"OR is_modified =" + iObjectID +" ");
                        //If the document's Level Project is shared copy that row's Number Size/Style settings
                        sbQuery.Append("DELETE FROM DP_LEVEL_DOC_AD_NUMBER_OPTION WHERE GENO_KEY =" + iObjectID + " ");
                        // The delete before this insert clears the object's number option rows so
                        // they are replaced, not duplicated. The insert selects every parent row
                        // and writes it under the object's key, keeping the other columns as they
                        // are, including LAST_EDITED_BY and LAST_EDITED_ON.
                        sbQuery.Append("INSERT INTO DP_LEVEL_DOC_AD_NUMBER_OPTION (GENO_KEY, OBJECT_PROPERTIES, NUMBER_FROM, ");
                        sbQuery.Append("NUMBER_LENGTH, LAST_EDITED_BY, LAST_EDITED_ON,NUMBER_TO,POSITION_FROM,POSITION_TO )");
                        sbQuery.Append("SELECT " + iObjectID + ", OBJECT_PROPERTIES, NUMBER_FROM, ");
                        sbQuery.Append("NUMBER_LENGTH,LAST_EDITED_BY,LAST_EDITED_ON,NUMBER_TO,POSITION_FROM,POSITION_TO ");
                        sbQuery.Append("FROM DP_LEVEL_DOC_AD_NUMBER_OPTION WHERE GENO_KEY =")
                            .Append(Convert.ToInt32(rdsMaxGeno.Tables[0].Rows[0]["GENO_KEY"].ToString()) + " ");
                       

                        // Lowered only after the parent's values are in the batch, which keeps the
                        // None block from replacing this builder.
                        bIsModify = false;
                        }
                    }
                }
                else if (iInheritance == (int)Security_Inheritance.To_Child) // parent
                {

                    // A null selected row yields no statements in this mode.
                    if (oSelectedRow != null)
                    {
                        // sQuery is still empty here, because this branch excludes the From_Parent
                        // one.
                        this.CreateColumnsforProperties(oSelectedRow, ref sQuery);
                        if (sQuery.Length > 0)
                        {
                            sQuery = sQuery.Substring(0,sQuery.Length-1);  
                        sbQuery = new StringBuilder();
                        // With no rdsLevels rows the builder stays empty and nothing reaches
                        // oQuery, even though the SET list was built.
                        if (rdsLevels != null && rdsLevels.Tables.Count > 0 && rdsLevels.Tables[0].Rows.Count > 0)
                        {
                            // Issues one update per listed level, each stamping is_modified with
                            // the object's key. If the object's own key is listed, its row is
                            // updated too.
                            foreach (DataRow dr in rdsLevels.Tables[0].Rows)
                            {
                                sbQuery.Append("update DP_LEVEL_PROJECT set " + sQuery + ",is_modified =" + iObjectID  +
                                               " where geno_key =" + Convert.ToInt32(dr["GENO_KEY"].ToString()) + " ");

                                //If the child Level is shared by other Levels' Level Projects
                                //copy the reviewed document's Number Size/Style settings to all those Level_Project_geno_keys
                                if (iObjectID != Convert.ToInt32(dr["GENO_KEY"].ToString()))
                                {
                                    // Replaces each other level's number options with copies of
                                    // the object's. The object's own key is skipped, because
                                    // deleting its rows first would leave nothing to copy from.
                                    sbQuery.Append("DELETE FROM DP_LEVEL_DOC_AD_NUMBER_OPTION WHERE GENO_KEY =" + Convert.ToInt32(dr["GENO_KEY"].ToString()) + " ");
                                    sbQuery.Append("INSERT INTO DP_LEVEL_DOC_AD_NUMBER_OPTION (GENO_KEY, OBJECT_PROPERTIES, NUMBER_FROM, ");
                                    sbQuery.Append("NUMBER_LENGTH, LAST_EDITED_BY, LAST_EDITED_ON,NUMBER_TO,POSITION_FROM,POSITION_TO )");
                                    sbQuery.Append("SELECT " + Convert.ToInt32(dr["GENO_KEY"].ToString()) + ", OBJECT_PROPERTIES, NUMBER_FROM, ");
                                    sbQuery.Append("NUMBER_LENGTH,LAST_EDITED_BY,LAST_EDITED_ON,NUMBER_TO,POSITION_FROM,POSITION_TO ");
                                    sbQuery.Append("FROM DP_LEVEL_DOC_AD_NUMBER_OPTION WHERE GENO_KEY =" + iObjectID + " ");
                                }
                            }
                        }
                    }
                }
                }
                // Runs for None, and for From_Parent when no parent row with writable columns was
                // found. In the latter case the object's own selected values are saved in place of
                // the parent's.
                if (iInheritance == (int)Security_Inheritance.None || bIsModify)
                {
                    if (oSelectedRow != null)
                    {
                        // Relies on sQuery being empty here, since the helper appends.
                        this.CreateColumnsforProperties(oSelectedRow, ref sQuery);

                        if (sQuery.Length > 0)
                        {
                            sQuery = sQuery.Substring(0,sQuery.Length-1);  
                        
                        // A new builder replaces any earlier one; in the fallback case the earlier
                        // one is still null.
                        sbQuery = new StringBuilder();
                        // Updates the object and every row already tied to it through is_modified,
                        // and keeps is_modified at the object's key on all of them. Example: row
                        // 42 and row 57 (is_modified 42) both receive the selected values and keep
                        // is_modified 42.
                        sbQuery.Append("update DP_LEVEL_PROJECT set " + sQuery + ",is_modified =" + iObjectID  +
                                       " where geno_key =" + iObjectID +"OR is_modified=" + iObjectID +" ");

                        // copy the Number Size/Style settings to all shared levels
                        if (rdsLevels != null && rdsLevels.Tables.Count > 0 && rdsLevels.Tables[0].Rows.Count > 0)
                        {
                            // Each listed level has its number option rows deleted and refilled
                            // from the object's rows. No key is skipped in this loop.
                            foreach (DataRow dr in rdsLevels.Tables[0].Rows)
                            {
                                sbQuery.Append("DELETE FROM DP_LEVEL_DOC_AD_NUMBER_OPTION WHERE GENO_KEY =" + Convert.ToInt32(dr["GENO_KEY"].ToString()) + " ");
                                sbQuery.Append("INSERT INTO DP_LEVEL_DOC_AD_NUMBER_OPTION (GENO_KEY, OBJECT_PROPERTIES, NUMBER_FROM, ");
                                sbQuery.Append("NUMBER_LENGTH, LAST_EDITED_BY, LAST_EDITED_ON,NUMBER_TO,POSITION_FROM,POSITION_TO )");
                                sbQuery.Append("SELECT " + Convert.ToInt32(dr["GENO_KEY"].ToString()) + ", OBJECT_PROPERTIES, NUMBER_FROM, ");
                                sbQuery.Append("NUMBER_LENGTH,LAST_EDITED_BY,LAST_EDITED_ON,NUMBER_TO,POSITION_FROM,POSITION_TO ");
                                sbQuery.Append("FROM DP_LEVEL_DOC_AD_NUMBER_OPTION WHERE GENO_KEY =" + iObjectID + " ");
                            }
                        }
                    }
                    }
                }

                // All statements are joined with spaces into one string, so the batch becomes a
                // single oQuery entry.
                if (sbQuery != null && sbQuery.Length > 0)
                {
                    oQuery.Add(sbQuery.ToString());
                }
            }
            finally
            {
                // These only clear local references; nothing is disposed here.
                sbQuery = null;
                sbLevelSQL = null;
                rdsMaxGeno = null;
            }
        }

        /// <summary>
        /// Creates the query for task.
        /// </summary>
        /// <param name="iObjectID">The i object ID.</param>
        /// <param name="iObject_type">Type of the i object.</param>
        /// <param name="iInheritance">The i inheritance.</param>
        /// <param name="oSelectedRow">The o selected row.</param>
        /// <param name="rdsLevels">The RDS levels.</param>
        /// <param name="oQuery">The o query.</param>
        /// <param name="oDBManager">The o DB manager.</param>
        /// <remarks>
        /// Used to save permissions in level_task table
        /// </remarks>
        private void CreateQueryforTask(int iObjectID, int iObject_type, int iInheritance, DataRow oSelectedRow,
                                         DataSet rdsLevels, ref ArrayList oQuery, ref CDBManager oDBManager)
        {

            // Follows the same three-way logic as the project method against DP_LEVEL_TASK,
            // without any number option copying.
            StringBuilder sbQuery = null;
            string sQuery = string.Empty;
            string[] sbLevelSQL = null;
            DataSet rdsMaxGeno = null;
            // Raised in the From_Parent branch and lowered once the parent's values are used. If
            // it is still raised, the None block runs on oSelectedRow.
            bool bIsModify = false;
            try
            {
                // inheritance = child
                if (iInheritance == (int)Security_Inheritance.From_Parent)
                {
                    bIsModify = true;

                    sbLevelSQL = new string[1];
                    // Finds the object's parent rows through genealogy; only the first row
                    // returned feeds the SET list and the is_modified value.
                    sbLevelSQL[0] = " select * from DP_LEVEL_TASK " +
                                    " where  geno_key in(SELECT parent_geno_key " +
                                    " FROM   genealogy" +
                                    " WHERE  geno_key =" + iObjectID + ")";
                    rdsMaxGeno = oDBManager.GetData(sbLevelSQL);

                    // If there is no parent row, bIsModify stays true and the selected row is
                    // saved instead.
                    if (rdsMaxGeno != null && rdsMaxGeno.Tables.Count > 0 && rdsMaxGeno.Tables[0].Rows.Count > 0)
                    {
                        this.CreateColumnsforProperties(rdsMaxGeno.Tables[0].Rows[0], ref sQuery);

                        if (sQuery.Length > 0)
                        {
                            // Removes the comma that follows the last SET pair.
                            sQuery = sQuery.Substring(0,sQuery.Length-1);   
                        sbQuery = new StringBuilder();
                        // Rows for the object, or already tied to it through is_modified, take the
                        // parent's values and get is_modified set to the parent's key.
                        sbQuery.Append("update DP_LEVEL_TASK set " + sQuery +
                                            ",is_modified =" + Convert.ToInt32(rdsMaxGeno.Tables[0].Rows[0]["GENO_KEY"].ToString()) +
                                        " where geno_key =" + iObjectID +"OR is_modified =" + iObjectID +" ");

                        // Keeps the None block below from overwriting this update.
                        bIsModify = false;
                        }
                    }
                }
                else if (iInheritance == (int)Security_Inheritance.To_Child) // parent
                {

                    if (oSelectedRow != null)
                    {
                        // sQuery is empty on entry here, since only one of the two branches runs.
                        this.CreateColumnsforProperties(oSelectedRow, ref sQuery);
                        if (sQuery.Length > 0)
                        {
                            sQuery = sQuery.Substring(0,sQuery.Length-1);   
                        sbQuery = new StringBuilder();
                        // Without rdsLevels rows no statement is produced, and oQuery is left
                        // unchanged.
                        if (rdsLevels != null && rdsLevels.Tables.Count > 0 && rdsLevels.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow dr in rdsLevels.Tables[0].Rows)
                            {
                                // Each listed level gets the selected values and the object's key
                                // in is_modified.
                                sbQuery.Append("update DP_LEVEL_TASK set " + sQuery + ",is_modified =" + iObjectID  +
                                               " where geno_key =" + Convert.ToInt32(dr["GENO_KEY"].ToString()) + " ");
                            }
                        }
                        }
                    }
                }
                // Runs for None, or for From_Parent when no usable parent row was found.
                if (iInheritance == (int)Security_Inheritance.None || bIsModify)
                {
                    if (oSelectedRow != null)
                    {
                        // Appends to an empty sQuery, because the parent branch produced nothing
                        // in the fallback case.
                        this.CreateColumnsforProperties(oSelectedRow, ref sQuery);

                        if (sQuery.Length > 0)
                        {
                            sQuery = sQuery.Substring(0,sQuery.Length-1);  
                        
                        sbQuery = new StringBuilder();
                        // Writes the object's row and every row already tied to it, leaving them
                        // tied to the object through is_modified.
                        sbQuery.Append("update DP_LEVEL_TASK set " + sQuery + ",is_modified =" + iObjectID +
                                       " where geno_key =" + iObjectID +"OR is_modified=" + iObjectID +" ");
                    }
                    }
                }

                // The whole batch goes in as one entry, and only when something was built.
                if (sbQuery != null && sbQuery.Length > 0)
                {
                    oQuery.Add(sbQuery.ToString());
                }
            }
            finally
            {
                // These only clear local references.
                sbLevelSQL= null;
                sbQuery = null;
            }

        }

        /// <summary>
        /// Creates the query for BOM.
        /// </summary>
        /// <param name="iObjectID">The i object ID.</param>
        /// <param name="iObject_type">Type of the i object.</param>
        /// <param name="iInheritance">The i inheritance.</param>
        /// <param name="oSelectedRow">The o selected row.</param>
        /// <param name="rdsLevels">The RDS levels.</param>
        /// <param name="oQuery">The o query.</param>
        /// <param name="oDBManager">The o DB manager.</param>
        /// <remarks>
        /// Used to save permissions in level_bom table
        /// </remarks>
        private void CreateQueryforBOM(int iObjectID, int iObject_type, int iInheritance, DataRow oSelectedRow,
                                        DataSet rdsLevels, ref ArrayList oQuery, ref CDBManager oDBManager)
        {
            // Same three-way logic as the task method, writing DP_LEVEL_BOM.
            StringBuilder sbQuery = null;
            string sQuery = string.Empty;
            string[] sbLevelSQL = null;
            DataSet rdsMaxGeno = null;
            // Lets the None block act as the fallback when the parent lookup yields no usable row.
            bool bIsModify = false;
            try
            {
                // inheritance = child
                if (iInheritance == (int)Security_Inheritance.From_Parent)
                {
                    bIsModify = true;

                    sbLevelSQL = new string[1];

                    // Selects the BOM rows of the object's parents; the first one returned is the
                    // source of the copied values.
                    sbLevelSQL[0] = " select * from DP_LEVEL_BOM " +
                                    " where  geno_key in(SELECT parent_geno_key " +
                                    " FROM   genealogy" +
                                    " WHERE  geno_key =" + iObjectID + ")";
                    rdsMaxGeno = oDBManager.GetData(sbLevelSQL);

                    // These checks guard the Rows[0] reads; if any fails, the selected row is
                    // saved instead.
                    if (rdsMaxGeno != null && rdsMaxGeno.Tables.Count > 0 && rdsMaxGeno.Tables[0].Rows.Count > 0)
                    {
                        this.CreateColumnsforProperties(rdsMaxGeno.Tables[0].Rows[0], ref sQuery);

                        if (sQuery.Length > 0)
                        {
                            // Strips the trailing comma after the last pair.
                            sQuery = sQuery.Substring(0, sQuery.Length - 1);
                        sbQuery = new StringBuilder();
                        // The object and the rows tied to it take the parent's values, and
                        // is_modified becomes the parent's key.
                        sbQuery.Append("update DP_LEVEL_BOM set " + sQuery +
                                            ",is_modified =" + Convert.ToInt32(rdsMaxGeno.Tables[0].Rows[0]["GENO_KEY"].ToString()) +
                                        " where geno_key =" + iObjectID +"OR is_modified =" + iObjectID +" ");
                        // Prevents the None block from also running with the selected row.
                        bIsModify = false;
                        }
                    }
                }
                else if (iInheritance == (int)Security_Inheritance.To_Child) // parent
                {

                    if (oSelectedRow != null)
                    {
                        // sQuery starts empty here, since the From_Parent branch did not run.
                        this.CreateColumnsforProperties(oSelectedRow, ref sQuery);

                        if (sQuery.Length > 0)
                        {
                            sQuery = sQuery.Substring(0, sQuery.Length - 1);
                        sbQuery = new StringBuilder();
                        // An empty or missing rdsLevels produces no statement.
                        if (rdsLevels != null && rdsLevels.Tables.Count > 0 && rdsLevels.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow dr in rdsLevels.Tables[0].Rows)
                            {
                                // One update per listed level, tying each to the object through
                                // is_modified.
                                sbQuery.Append("update DP_LEVEL_BOM set " + sQuery +
                                               ",is_modified =" + iObjectID +
                                               " where geno_key =" + Convert.ToInt32(dr["GENO_KEY"].ToString()) + " ");

                            }
                        }
                    }
                }
                }
                // Entered for None, or for From_Parent without a usable parent row.
                if (iInheritance == (int)Security_Inheritance.None || bIsModify)
                {
                    if (oSelectedRow != null)
                    {
                        // Relies on sQuery still being empty, since the helper appends.
                        this.CreateColumnsforProperties(oSelectedRow, ref sQuery);

                        if (sQuery.Length > 0)
                        {
                            sQuery = sQuery.Substring(0, sQuery.Length - 1);
                        
                        sbQuery = new StringBuilder();
                        // Updates the object and the rows already tied to it, and keeps their
                        // is_modified at the object's key.
                        sbQuery.Append("update DP_LEVEL_BOM set " + sQuery + ",is_modified =" + iObjectID +
                                       " where geno_key =" + iObjectID +"OR is_modified=" + iObjectID +" ");
                    }
                    }
                }

                // The batch is added as a single string, and only when non-empty.
                if (sbQuery != null && sbQuery.Length > 0)
                {
                    oQuery.Add(sbQuery.ToString());
                }
            }
            finally
            {
                // These only clear local references.
                sbQuery = null;
                rdsMaxGeno = null;
            }
        }
        /// <summary>
        /// Creates the query for part.
        /// </summary>
        /// <param name="iObjectID">The i object ID.</param>
        /// <param name="iObject_type">Type of the i object.</param>
        /// <param name="iInheritance">The i inheritance.</param>
        /// <param name="oSelectedRow">The o selected row.</param>
        /// <param name="rdsLevels">The RDS levels.</param>
        /// <param name="oQuery">The o query.</param>
        /// <param name="oDBManager">The o DB manager.</param>
        /// <remarks>
        /// Used to save permissions in level_part table
        /// </remarks>
        private void CreateQueryforPart(int iObjectID, int iObject_type, int iInheritance, DataRow oSelectedRow,
                                         DataSet rdsLevels, ref ArrayList oQuery, ref CDBManager oDBManager)
        {
            // Same structure as the project method against DP_LEVEL_PART. It replicates rows of
            // DP_LEVEL_LINK_GENO in place of number options.
            StringBuilder sbQuery = null;
            string sQuery = string.Empty;
            string[] sbLevelSQL = null;
            DataSet rdsMaxGeno = null;
            // Raised on entering From_Parent and lowered once the parent's values are queued.
            // Otherwise the None block saves the selected row.
            bool bIsModify = false;
            try
            {
                // inheritance = child
                if (iInheritance == (int)Security_Inheritance.From_Parent)
                {
                    bIsModify = true;

                    sbLevelSQL = new string[1];

                    // Selects the part rows of the object's parents; only the first returned row
                    // is used.
                    sbLevelSQL[0] = " select * from DP_LEVEL_PART " +
                                    " where  geno_key in(SELECT parent_geno_key " +
                                    " FROM   genealogy" +
                                    " WHERE  geno_key =" + iObjectID + ")";
                    rdsMaxGeno = oDBManager.GetData(sbLevelSQL);

                    if (rdsMaxGeno != null && rdsMaxGeno.Tables.Count > 0 && rdsMaxGeno.Tables[0].Rows.Count > 0)
                    {
                        // The parent's row provides the SET list, so its values overwrite the
                        // object's.
                        this.CreateColumnsforProperties(rdsMaxGeno.Tables[0].Rows[0], ref sQuery);
                        if (sQuery.Length > 0)
                        {
                            sQuery = sQuery.Substring(0,sQuery.Length-1);
                        sbQuery = new StringBuilder();
                        // The object and every row tied to it through is_modified take the
                        // parent's values and get is_modified set to the parent's key.
                        sbQuery.Append("update DP_LEVEL_PART set " + sQuery +
                                            ",is_modified =" + Convert.ToInt32(rdsMaxGeno.Tables[0].Rows[0]["GENO_KEY"].ToString()) +
                                            " where geno_key =" + iObjectID +"OR is_modified =" + iObjectID +" ");
                            //copy the links (notes) to the new object
                        sbQuery.Append("DELETE FROM DP_LEVEL_LINK_GENO WHERE OBJECT_GENO_KEY =" + iObjectID +"AND OBJECT = 2 ");
                        // The preceding delete clears only the object's link rows with OBJECT = 2.
                        // This insert copies every link row of the parent under the object's key,
                        // each with its own OBJECT value.
                        sbQuery.Append("INSERT INTO DP_LEVEL_LINK_GENO (OBJECT_GENO_KEY, LINKED_GENO_KEY,OBJECT)SELECT " + iObjectID + ",LINKED_GENO_KEY,OBJECT ");
                        // The parent key here comes from the same first row used for the SET list.
                        sbQuery.Append("FROM DP_LEVEL_LINK_GENO WHERE DP_LEVEL_LINK_GENO.OBJECT_GENO_KEY = " + Convert.ToInt32(rdsMaxGeno.Tables[0].Rows[0]["GENO_KEY"].ToString()));

                        // Stops the None block from replacing this builder.
                        bIsModify = false;
                    }
                }
                }
                else if (iInheritance == (int)Security_Inheritance.To_Child) // parent
                {

                    if (oSelectedRow != null)
                    {
                        // sQuery is empty here, since the From_Parent branch did not run.
                        this.CreateColumnsforProperties(oSelectedRow, ref sQuery);
                        if (sQuery.Length > 0)
                        {
                            sQuery = sQuery.Substring(0,sQuery.Length-1);
                        sbQuery = new StringBuilder();
                        // With no rdsLevels rows, nothing is queued for this mode.
                        if (rdsLevels != null && rdsLevels.Tables.Count > 0 && rdsLevels.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow dr in rdsLevels.Tables[0].Rows)
                            {
                                // Updates each listed level with the selected values and ties it
                                // to the object through is_modified.
                                sbQuery.Append("update DP_LEVEL_PART set " + sQuery +
                                                ",is_modified =" + iObjectID +
                                               " where geno_key =" + Convert.ToInt32(dr["GENO_KEY"].ToString()) + " ");
                                //If the child Level is shared by other Levels' Level Projects
                                //copy the reviewed object's links (notes) to all those Level_Project_geno_keys
                                if (iObjectID != Convert.ToInt32(dr["GENO_KEY"].ToString()))
                                {
                                    // Each other level has its OBJECT = 2 links deleted, then
                                    // receives copies of all the object's link rows. The object's
                                    // own key is skipped, so its links are not deleted before they
                                    // are copied.
                                    sbQuery.Append("DELETE FROM DP_LEVEL_LINK_GENO WHERE OBJECT_GENO_KEY =" + Convert.ToInt32(dr["GENO_KEY"].ToString()) + "AND OBJECT = 2 ");
                                    sbQuery.Append("INSERT INTO DP_LEVEL_LINK_GENO (OBJECT_GENO_KEY, LINKED_GENO_KEY,OBJECT)SELECT " + Convert.ToInt32(dr["GENO_KEY"].ToString()) + ",LINKED_GENO_KEY,OBJECT ");
                                    sbQuery.Append("FROM DP_LEVEL_LINK_GENO WHERE DP_LEVEL_LINK_GENO.OBJECT_GENO_KEY = " + iObjectID + " ");                                   
                                }
                            }
                        }
                    }
                }
                }
                // Runs for None, and for From_Parent when no parent row with writable columns was
                // found.
                if (iInheritance == (int)Security_Inheritance.None || bIsModify)
                {
                    if (oSelectedRow != null)
                    {
                        // Appends to an empty sQuery, since the helper never resets it.
                        this.CreateColumnsforProperties(oSelectedRow, ref sQuery);

                        if (sQuery.Length > 0)
                        {
                            sQuery = sQuery.Substring(0,sQuery.Length-1);  

                        // Lists the part rows already tied to the object through is_modified,
                        // leaving out the object itself. This read happens now, before the queued
                        // update runs, so it sees the ties as they stand; these rows are the ones
                        // whose links are replaced below.
                        sbLevelSQL = new string[1];
                        //get a list of all the levels that this part's level project shared with the reviewed part's level project
                        sbLevelSQL[0] = " select GENO_KEY from DP_LEVEL_PART " +
                                        " where is_modified =" + iObjectID +
                                        "and geno_key <>" + iObjectID;

                        rdsMaxGeno = new DataSet();
                        // The result replaces the empty DataSet made just above.
                        rdsMaxGeno = oDBManager.GetData(sbLevelSQL);

                        sbQuery = new StringBuilder();
                        // Writes the selected values to the object and every row tied to it, and
                        // keeps their is_modified at the object's key.
                        sbQuery.Append("update DP_LEVEL_PART set " + sQuery + ",is_modified =" + iObjectID +
                                       " where geno_key =" + iObjectID +"OR is_modified=" + iObjectID +" ");

                        // copy the links (notes) to all shared levels
                        if (rdsMaxGeno != null && rdsMaxGeno.Tables.Count > 0 && rdsMaxGeno.Tables[0].Rows.Count > 0)
                        {
                            // For each tied level, its OBJECT = 2 links are deleted and the
                            // object's link rows are copied under that level's key.
                            foreach (DataRow dr in rdsMaxGeno.Tables[0].Rows)
                            {
                                sbQuery.Append("DELETE FROM DP_LEVEL_LINK_GENO WHERE OBJECT_GENO_KEY =" + Convert.ToInt32(dr["GENO_KEY"].ToString()) + "AND OBJECT = 2 ");
                                sbQuery.Append("INSERT INTO DP_LEVEL_LINK_GENO (OBJECT_GENO_KEY, LINKED_GENO_KEY,OBJECT)SELECT " + Convert.ToInt32(dr["GENO_KEY"].ToString()) + ",LINKED_GENO_KEY,OBJECT ");
                                sbQuery.Append("FROM DP_LEVEL_LINK_GENO WHERE DP_LEVEL_LINK_GENO.OBJECT_GENO_KEY = " + iObjectID + " ");
                            }
                        }

                    }
                    }
                }


                // Adds the whole batch as one oQuery entry when it is not empty.
                if (sbQuery != null && sbQuery.Length > 0)
                {
                    oQuery.Add(sbQuery.ToString());
                }
            }
            finally
            {
                // These only clear local references.
                sbQuery = null;
                rdsMaxGeno = null;
                sbLevelSQL = null;
            }
        }

        /// <summary>
        /// Creates the columnsfor properties.
        /// </summary>
        /// <param name="rRow">The r row.</param>
        /// <param name="sQuery">The s query.</param>
        /// <remarks>
        /// Used to create columns
        /// </remarks>
        private void CreateColumnsforProperties(DataRow rRow, ref string sQuery)
        {
            // A null row leaves sQuery unchanged, so callers see an empty list and queue no
            // statement.
            if (rRow != null)
            {
                // Walks the columns in order and appends "NAME = value," for each writable one.
                // Example: GENO_KEY 7, bool FLAG true, decimal QTY 2.5, PART_LENGTH DBNull and int
                // COUNT DBNull give "FLAG = 1,QTY = 2.5,PART_LENGTH = NULL,COUNT = 0,".
                for (int i = 0; i < rRow.Table.Columns.Count; i++)
                {
                    // ENABLE_WRENCH_DRIVE is written only when its trimmed value is "1". This
                    // helper can therefore set that column to 1 but never writes any other value
                    // for it.
                    if (rRow.Table.Columns[i].ColumnName == "ENABLE_WRENCH_DRIVE" && rRow[i].ToString().Trim() != "1")
                    {
                        continue;
                    }
                    // The key and bookkeeping columns are never in the SET list. Names are
                    // compared with ==, so they must match the column names exactly, including
                    // case.
                    if (rRow.Table.Columns[i].ColumnName != "IS_MODIFIED" &&
                        rRow.Table.Columns[i].ColumnName != "GENO_KEY" &&
                        rRow.Table.Columns[i].ColumnName != "IS_INHERITED" &&
                        rRow.Table.Columns[i].ColumnName != "rowguid")
                    {
                        // The two halves produce the same text; the first assigns sQuery, the
                        // second appends to it.
                        if (sQuery.Length == 0)
                        {
                            // String and DateTime values are quoted after passing through
                            // CompileSQL. A DBNull value gives empty text between the quotes,
                            // because DBNull.ToString returns an empty string.
                            if (rRow.Table.Columns[i].DataType == typeof (string) ||
                                rRow.Table.Columns[i].DataType == typeof (DateTime))
                            {
                                // Among the quoted columns, only DOC_ORIGIN_CODE turns an empty
                                // value into NULL.
                                if (rRow.Table.Columns[i].ColumnName == "DOC_ORIGIN_CODE")
                                {
                                    if (rRow[i].ToString().Length > 0)
                                    {
                                        sQuery = rRow.Table.Columns[i].ColumnName + " = '" +
                                                 this.CompileSQL(rRow[i].ToString()) + "',";

                                    }
                                    else
                                    {
                                        sQuery = rRow.Table.Columns[i].ColumnName + " =  NULL,";
                                    }
                                }
                                else
                                {
                                // Any other empty text or date value is written as '' rather than
                                // NULL.
                                sQuery = rRow.Table.Columns[i].ColumnName + " = '" +
                                         this.CompileSQL(rRow[i].ToString()) + "',";
                            }
                            }
                            else
                            {
                                // For the other types, empty text means DBNull. Non-empty values
                                // go unquoted: booleans as 1 or 0, everything else in the
                                // invariant culture, so a decimal 2.5 is written as 2.5.
                                if (rRow[i].ToString().Length > 0)
                                {
                                    sQuery = rRow.Table.Columns[i].ColumnName + " = " +
                                             Convert.ToString(rRow[i] is bool ? (object)Convert.ToInt32(rRow[i]) : rRow[i], System.Globalization.CultureInfo.InvariantCulture) + ",";
                                }
                                else if (rRow.Table.Columns.Contains("PART_LENGTH") && rRow.Table.Columns[i].ColumnName.ToString().Equals("PART_LENGTH"))
                                {
                                    // These five columns are written as NULL when empty; any other
                                    // empty non-text column gets 0.
                                    sQuery = rRow.Table.Columns[i].ColumnName + " = NULL,";
                                }
                                else if (rRow.Table.Columns.Contains("BASE_QUANTITY") && rRow.Table.Columns[i].ColumnName.ToString().Equals("BASE_QUANTITY"))
                                {
                                    sQuery = rRow.Table.Columns[i].ColumnName + " = NULL,";
                                }
                                else if (rRow.Table.Columns.Contains("ITEM_INCR_BY") && rRow.Table.Columns[i].ColumnName.ToString().Equals("ITEM_INCR_BY"))
                                {
                                    sQuery = rRow.Table.Columns[i].ColumnName + " = NULL,";
                                }
                                else if (rRow.Table.Columns.Contains("ITEM_START_BY") && rRow.Table.Columns[i].ColumnName.ToString().Equals("ITEM_START_BY"))
                                {
                                    sQuery = rRow.Table.Columns[i].ColumnName + " = NULL,";
                                }
                                else if (rRow.Table.Columns.Contains("NUMBER_OF_VERSIONS") && rRow.Table.Columns[i].ColumnName.ToString().Equals("NUMBER_OF_VERSIONS"))
                                {
                                    sQuery = rRow.Table.Columns[i].ColumnName + " = NULL,";
                                }
                                else
                                {
                                    // Example: an empty int column COUNT becomes "COUNT = 0,".
                                    sQuery = rRow.Table.Columns[i].ColumnName + " = 0,";
                                }

                            }
                        }
                        else
                        {
                            // Same formatting as the first half, appended after the pairs built so
                            // far.
                            if (rRow.Table.Columns[i].DataType == typeof (string) ||
                                rRow.Table.Columns[i].DataType == typeof (DateTime))
                            {
                                // DOC_ORIGIN_CODE again maps an empty value to NULL.
                                if (rRow.Table.Columns[i].ColumnName == "DOC_ORIGIN_CODE")
                                {
                                    if (rRow[i].ToString().Length > 0)
                                    {
                                        sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = '" +
                                                 this.CompileSQL(rRow[i].ToString()) + "',";

                                    }
                                    else
                                    {
                                        sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " =  NULL,";
                                    }
                                }
                                else
                                {
                                sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = '" +
                                         this.CompileSQL(rRow[i].ToString()) + "',";
                            }
                            }
                            else
                            {
                                // Non-empty values are written unquoted, with booleans as 1 or 0
                                // and the invariant culture for other values.
                                if (rRow[i].ToString().Length > 0)
                                {
                                    sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = " +
                                             Convert.ToString(rRow[i] is bool ? (object)Convert.ToInt32(rRow[i]) : rRow[i], System.Globalization.CultureInfo.InvariantCulture) + ",";
                                }
                                else if (rRow.Table.Columns.Contains("PART_LENGTH") && rRow.Table.Columns[i].ColumnName.ToString().Equals("PART_LENGTH")) 
                                {
                                    sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = NULL,";
                                }
                                else if (rRow.Table.Columns.Contains("BASE_QUANTITY") && rRow.Table.Columns[i].ColumnName.ToString().Equals("BASE_QUANTITY"))
                                {
                                    sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = NULL,";
                                }
                                else if (rRow.Table.Columns.Contains("ITEM_INCR_BY") && rRow.Table.Columns[i].ColumnName.ToString().Equals("ITEM_INCR_BY"))
                                {
                                    sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = NULL,";
                                }
                                else if (rRow.Table.Columns.Contains("ITEM_START_BY") && rRow.Table.Columns[i].ColumnName.ToString().Equals("ITEM_START_BY"))
                                {
                                    sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = NULL,";
                                }
                                else if (rRow.Table.Columns.Contains("NUMBER_OF_VERSIONS") && rRow.Table.Columns[i].ColumnName.ToString().Equals("NUMBER_OF_VERSIONS"))
                                {
                                    sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = NULL,";
                                }
                                else
                                {
                                    // The remaining empty non-text columns default to 0.
                                    sQuery = sQuery + rRow.Table.Columns[i].ColumnName + " = 0,";
                                }
                            }
                            }
                        }
                    }
                }
            }
        }
    }
