/*
 * Saves custom characteristic values for one object revision into numbered tables
 * CUSTOM_OBJECT_CHAR_DETAILS_n, then rewrites its list-of-values selections if any are given.
 * SaveCustomChar sorts the incoming rows by TABLE_ID and asks the database whether the object
 * already has a row in each row's table. It then builds an UPDATE or an INSERT per table in arrays
 * indexed by TABLE_ID minus one. The statements go to the shared CDBManager in one ExecuteSQL
 * call. A CHAR_LOV table in the same DataSet is then passed to SaveCustomLovInObjects, which
 * queues DELETEs and INSERTs and runs them as one batch.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using WrenchSrvShared;

namespace WrenchBizLogic
{
    public class cCustomProperties
    {
        /// <summary>
        /// One manager per instance serves both the existence queries and the statement batches of
        /// both methods here.
        /// </summary>
        WrenchSrvShared.CDBManager oDBManager = new WrenchSrvShared.CDBManager();
        public cCustomProperties()
        {

        }
        /// <summary>
        /// Expects table 0 to hold TABLE_ID, FIELD_NAME, DATA_TYPE, LOV_TYPE and CHAR_VALUE
        /// columns. The work happens on a sorted copy, so the extra INSERTION_UPDATION column is
        /// added to the copy only. TABLE_ID values are expected to be 1 or higher, since each one
        /// selects slot TABLE_ID-1 in arrays sized by the largest TABLE_ID.
        /// </summary>
        public void SaveCustomChar(Int32 ObjID, Int32 ObjType, Int32 iRev_NO, ref DataSet oDsCharValues)
        {
            string sUpdQry = string.Empty;
            DataSet ds_CheckCount = null;
            Int32 iTableIndex = 0;

            DataView oDvCopy = new DataView(oDsCharValues.Tables[0]);
            // Sorting keeps the rows of one table next to each other, which the update builder
            // relies on, because sUpdQry only remembers the header of the table most recently
            // started. Sorting also puts the largest TABLE_ID last.
            oDvCopy.Sort = "TABLE_ID ASC";
            DataTable dt_new = oDvCopy.ToTable();
            if (dt_new.Rows.Count == 0)
            {
                return;
            }
            // Example: TABLE_IDs 1, 3, 3 give maxMapID 3, so slots 0..2 exist and slot 1 simply
            // stays empty.
            Int32 maxMapID = Convert.ToInt32(dt_new.Rows[dt_new.Rows.Count - 1]["TABLE_ID"].ToString());
            string[] arrsqlIns = new string[maxMapID];
            string[] arrsqlUpd = new string[maxMapID];

            int iCntr = 0;
            for (iCntr = 0; iCntr < maxMapID; iCntr++)
            {
                arrsqlIns[iCntr] = string.Empty;
                arrsqlUpd[iCntr] = string.Empty;
            }
            Int32 RowCount = 0;
            //chk if is update or insert
            if (!dt_new.Columns.Contains("INSERTION_UPDATION"))
            {
                dt_new.Columns.Add("INSERTION_UPDATION", typeof(string));
            }
            foreach (DataRow dr in dt_new.Rows)
            {

                // Slot 0 is borrowed to send a single count query and is cleared right after, so
                // it cannot leak into the final batch. The count depends only on TABLE_ID and the
                // object keys, so every row of one table gets the same flag, and no table mixes
                // UPDATE and INSERT.
                arrsqlIns[0] = " Select count(*) as ROW_COUNT from CUSTOM_OBJECT_CHAR_DETAILS_" + Convert.ToInt32(dr["TABLE_ID"].ToString()) + " where OBJECT_ID = " + ObjID + " and OBJECT = " + ObjType + " and OBJECT_REV_NO = " + iRev_NO + "";

                ds_CheckCount = oDBManager.GetData(arrsqlIns);
                arrsqlIns[0] = string.Empty;
                RowCount = RowCount + System.Convert.ToInt32(ds_CheckCount.Tables[0].Rows[0][0].ToString());
                if (ds_CheckCount != null && ds_CheckCount.Tables.Count > 0)
                {
                    if (ds_CheckCount.Tables[0].Rows.Count > 0)
                    {
                        // A NULL or zero count means no row exists yet, so the row is marked for
                        // insert.
                        if (ds_CheckCount.Tables[0].Rows[0][0] == System.DBNull.Value || System.Convert.ToInt32(ds_CheckCount.Tables[0].Rows[0][0].ToString()) == 0)
                        {
                            dr["INSERTION_UPDATION"] = "I";
                        }
                        else
                        {
                            dr["INSERTION_UPDATION"] = "U";
                        }
                    }
                }
            }

            DataRow[] drUpdRows = dt_new.Select("INSERTION_UPDATION='U'");
                if (drUpdRows.Length > 0)
                {
                    foreach (DataRow dr in drUpdRows)
                    {

                        iTableIndex = System.Convert.ToInt32(dr["TABLE_ID"].ToString()) - 1;
                        if (arrsqlUpd[iTableIndex] == string.Empty)
                        {
                            // arrsqlUpd holds the growing statement, and sUpdQry keeps the bare
                            // header so the next check can tell whether any assignment follows it
                            // yet.
                            arrsqlUpd[iTableIndex] = "UPDATE CUSTOM_OBJECT_CHAR_DETAILS_" + (iTableIndex + 1).ToString().Trim() + " SET ";
                            sUpdQry = "UPDATE CUSTOM_OBJECT_CHAR_DETAILS_" + (iTableIndex + 1).ToString().Trim() + " SET ";
                        }
                        // A comma goes in only once the text has grown past the bare header, that
                        // is, before the second and later assignments of a table.
                        if (arrsqlUpd[iTableIndex] != sUpdQry)
                            arrsqlUpd[iTableIndex] = arrsqlUpd[iTableIndex] + ",";

                        // DATA_TYPE 3 without LOV_TYPE 1 is written as a 'yyyy/MM/dd HH:mm' string
                        // in the invariant culture, so seconds are dropped. A blank value becomes
                        // null here and in the text branch.
                        if ((dr["DATA_TYPE"].ToString().Trim() == "3" && (!dr["LOV_TYPE"].ToString().Trim().Equals("1"))))//Check if Datetime
                        {
                            if (dr["CHAR_VALUE"].ToString().Trim() != "")
                            {
                                arrsqlUpd[iTableIndex] = arrsqlUpd[iTableIndex] + QuoteName(dr["FIELD_NAME"].ToString()) + "='" + System.Convert.ToDateTime(dr["CHAR_VALUE"].ToString().Trim()).ToString("yyyy/MM/dd HH:mm", System.Globalization.CultureInfo.InvariantCulture) + "'";
                            }
                            else
                            {
                                arrsqlUpd[iTableIndex] = arrsqlUpd[iTableIndex] + QuoteName(dr["FIELD_NAME"].ToString()) + "= null";
                            }
                        }
                        else
                        {
                            if (dr["CHAR_VALUE"].ToString().Trim() != "")
                            {
                                // Text values are wrapped in an N'' literal after
                                // CTools.CompileSQL is applied to the raw value.
                                arrsqlUpd[iTableIndex] = arrsqlUpd[iTableIndex] + QuoteName(dr["FIELD_NAME"].ToString()) + "=N'" + CTools.CompileSQL(dr["CHAR_VALUE"].ToString()) + "'";
                            }
                            else
                            {
                                arrsqlUpd[iTableIndex] = arrsqlUpd[iTableIndex] + QuoteName(dr["FIELD_NAME"].ToString()) + "= null";
                            }
                        }

                    }
                    iCntr = 0;
                    for (iCntr = 0; iCntr < maxMapID; iCntr++)
                    {
                        if (arrsqlUpd[iCntr] != string.Empty)
                        {
                            // Finished updates are moved into arrsqlIns, which is the array
                            // actually executed, and each is limited to the given object type, id
                            // and revision.
                            arrsqlIns[iCntr] = arrsqlUpd[iCntr] + " WHERE OBJECT = " + ObjType + " AND OBJECT_ID = " + ObjID + " and OBJECT_REV_NO = " + iRev_NO;
                        }
                    }
                }
                drUpdRows = null;
                drUpdRows = dt_new.Select("INSERTION_UPDATION='I'");

                if (drUpdRows.Length > 0)
                {
                    foreach (DataRow dr in drUpdRows)
                    {
                        iTableIndex = System.Convert.ToInt32(dr["TABLE_ID"].ToString()) - 1;
                        // For inserts, arrsqlUpd is reused to hold the column list. This works
                        // because a table flagged for insert never received UPDATE text above.
                        if (arrsqlUpd[iTableIndex] != string.Empty)
                            arrsqlUpd[iTableIndex] = arrsqlUpd[iTableIndex] + "," + QuoteName(dr["FIELD_NAME"].ToString());
                        else
                            arrsqlUpd[iTableIndex] = "Insert into CUSTOM_OBJECT_CHAR_DETAILS_" + (iTableIndex + 1).ToString().Trim() + "(OBJECT,OBJECT_ID,OBJECT_REV_NO," + QuoteName(dr["FIELD_NAME"].ToString());
                        // arrsqlIns gathers the matching value list in the same row order, so
                        // columns and values line up. The first value for a table is prefixed with
                        // the three key values.
                        if (arrsqlIns[iTableIndex] != string.Empty)
                        {
                            if ((dr["DATA_TYPE"].ToString().Trim() == "3" && (!dr["LOV_TYPE"].ToString().Trim().Equals("1"))))//Check if Datetime
                            {
                                if (dr["CHAR_VALUE"].ToString().Trim() != "")
                                {
                                    arrsqlIns[iTableIndex] = arrsqlIns[iTableIndex] + ",'" + Convert.ToDateTime(dr["CHAR_VALUE"].ToString().Trim()).ToString("yyyy/MM/dd HH:mm", System.Globalization.CultureInfo.InvariantCulture) + "'";
                                }
                                else
                                {
                                    arrsqlIns[iTableIndex] = arrsqlIns[iTableIndex] + ",null";
                                }
                            }
                            else
                            {
                                if (dr["CHAR_VALUE"].ToString().Trim() != "")
                                {
                                    arrsqlIns[iTableIndex] = arrsqlIns[iTableIndex] + ",N'" + CTools.CompileSQL(dr["CHAR_VALUE"].ToString()) + "'";
                                }
                                else
                                {
                                    arrsqlIns[iTableIndex] = arrsqlIns[iTableIndex] + ",null";
                                }
                            }
                        }
                        else
                        {
                            if ((dr["DATA_TYPE"].ToString().Trim() == "3" && (!dr["LOV_TYPE"].ToString().Trim().Equals("1"))))//Check if Datetime
                            {
                                if (dr["CHAR_VALUE"].ToString().Trim() != "")
                                {
                                    arrsqlIns[iTableIndex] = ObjType + "," + ObjID + "," + iRev_NO + ",'" + Convert.ToDateTime(dr["CHAR_VALUE"].ToString().Trim()).ToString("yyyy/MM/dd HH:mm", System.Globalization.CultureInfo.InvariantCulture) + "'";
                                }
                                else
                                {
                                    arrsqlIns[iTableIndex] = ObjType + "," + ObjID + "," + iRev_NO + ",null";
                                }
                            }
                            else
                            {
                                if (dr["CHAR_VALUE"].ToString().Trim() != "")
                                {
                                    arrsqlIns[iTableIndex] = ObjType + "," + ObjID + "," + iRev_NO + ",N'" + CTools.CompileSQL(dr["CHAR_VALUE"].ToString()) + "'";
                                }
                                else
                                {
                                    arrsqlIns[iTableIndex] = ObjType + "," + ObjID + "," + iRev_NO + ",null";
                                }
                            }
                        }
                    }
                    iCntr = 0;
                    for (iCntr = 0; iCntr < maxMapID; iCntr++)
                    {
                        // UPDATE statements already in arrsqlIns are skipped, and every other
                        // non-empty slot is wrapped into a full INSERT. Example: fields A='x' and
                        // B blank in table 2, for type 5, id 10 and revision 0, give Insert into
                        // CUSTOM_OBJECT_CHAR_DETAILS_2(OBJECT,OBJECT_ID,OBJECT_REV_NO,[A],[B])
                        // VALUES (5,10,0,N'x',null).
                        if (arrsqlIns[iCntr] != string.Empty && !arrsqlIns[iCntr].ToUpper().StartsWith("UPDATE CUSTOM_OBJECT_CHAR_DETAILS_"))
                        {
                            arrsqlIns[iCntr] = arrsqlUpd[iCntr] + ") VALUES (" + arrsqlIns[iCntr] + ")";
                        }
                    }
                }
                // The whole array, empty slots included, is sent in one call only after every
                // existence check has finished.
                oDBManager.ExecuteSQL(arrsqlIns);

                if (oDsCharValues.Tables.Contains("CHAR_LOV"))
                {
                    ArrayList vArrSql = new ArrayList(0);
                    // The callee replaces the list it receives, so vArrSql here only satisfies the
                    // ref parameter.
                    SaveCustomLovInObjects(ref vArrSql, oDsCharValues.Tables["CHAR_LOV"], ObjType, ObjID, iRev_NO);
                }
            }
        /// <summary>
        /// Brackets the trimmed name and doubles any closing bracket, so a]b becomes [a]]b].
        /// </summary>
        private static string QuoteName(string sName)
        {
            return "[" + sName.Trim().Replace("]", "]]") + "]";
        }
        /// <summary>
        /// Rebuilds LOV selections by queuing DELETEs ahead of INSERTs and running them as one
        /// batch. Nothing runs for a null or empty table, or for one lacking CHAR_ID or LOV_ID.
        /// </summary>
        private void SaveCustomLovInObjects(ref ArrayList vArrSql, DataTable voDtCustom, int viObject, int viObjectId, int viObjectRev)
        {
            string vsSql = string.Empty; ArrayList arrObj = new ArrayList(0); vArrSql = new ArrayList(0);
            Boolean objExists = false;
            if (voDtCustom != null && voDtCustom.Rows.Count > 0 && voDtCustom.Columns.Contains("CHAR_ID") && voDtCustom.Columns.Contains("LOV_ID"))
            {
                // When the table carries its own OBJECT, OBJECT_ID and OBJECT_REV_NO columns, each
                // row supplies its own keys. In that case the revision passed in is replaced by 0
                // for the first delete.
                if (voDtCustom.Columns.Contains("OBJECT") && voDtCustom.Columns.Contains("OBJECT_ID") && voDtCustom.Columns.Contains("OBJECT_REV_NO"))
                {
                    objExists = true;
                    viObjectRev = 0;
                }
                // This first DELETE clears the caller's object before any insert is queued.
                vArrSql.Add("DELETE FROM CUSTOM_OBJECT_CHAR_LOV_VALUES WHERE OBJECT=" + viObject + " AND OBJECT_REV_NO=" + viObjectRev + " AND OBJECT_ID=" + viObjectId);
                foreach (DataRow dr in voDtCustom.Rows)
                {
                    if (objExists)
                    {
                        // A key that fails to parse becomes 0, because TryParse writes 0 on
                        // failure.
                        Int32.TryParse(dr["OBJECT"].ToString(), out  viObject);
                        Int32.TryParse(dr["OBJECT_ID"].ToString(), out  viObjectId); 
                        Int32.TryParse(dr["OBJECT_REV_NO"].ToString(), out  viObjectRev);
                        string sObjKey = viObject + "," + viObjectId + "," + viObjectRev;
                        // arrObj remembers keys already queued for deletion, so each distinct
                        // object gets one DELETE. That DELETE is queued ahead of the object's
                        // first INSERT, so later deletes in the batch do not remove rows just
                        // added.
                        if (!arrObj.Contains(sObjKey))
                        {
                            arrObj.Add(sObjKey);
                            vArrSql.Add("DELETE FROM CUSTOM_OBJECT_CHAR_LOV_VALUES WHERE OBJECT=" + viObject + " AND OBJECT_REV_NO=" + viObjectRev + " AND OBJECT_ID=" + viObjectId);
                    }
                    }
                    // Convert.ToInt64 throws on a blank or non-numeric CHAR_ID or LOV_ID before
                    // anything is executed.
                    vsSql = "INSERT INTO CUSTOM_OBJECT_CHAR_LOV_VALUES (OBJECT,OBJECT_ID,OBJECT_REV_NO,CHAR_ID,LOV_ID) "
                     + " VALUES(" + viObject + "," + viObjectId + "," + viObjectRev 
                     + "," + Convert.ToInt64(dr["CHAR_ID"].ToString().Trim()) + "," + Convert.ToInt64(dr["LOV_ID"].ToString().Trim()) + ")";
                    vArrSql.Add(vsSql);
                }
                Int32 iCount = vArrSql.Count;
                // Entry 0 is always the first DELETE, so the batch runs once at least one more
                // statement follows it.
                if (iCount > 1)
                {
                    string[] sqlstring = new string[iCount];
                    vArrSql.CopyTo(sqlstring);
                    oDBManager.ExecuteSQL(sqlstring);
                }
            }
        }
    }
}
