/*
 * Tests that cCustomProperties.SaveCustomChar stores each VALUES row in the details table numbered
 * by its TABLE_ID and stores the CHAR_LOV rows in CUSTOM_OBJECT_CHAR_LOV_VALUES. A second save for
 * the same object should update those rows in place. The Values helper builds the two-table
 * DataSet that the save takes, and the test rebuilds the shared database first.
 */
using System;
using System.Data;
using System.Linq;
using WrenchSrvShared;
using Xunit;

namespace WrenchBizLogic.Tests
{
    public class cCustomPropertiesTests
    {
        private static DataSet Values(string sMaterial, string sInspectedOn, string sSupplier, params long[] laLovIds)
        {
            DataTable ldtValues = new DataTable("VALUES");
            ldtValues.Columns.Add("TABLE_ID", typeof(int));
            ldtValues.Columns.Add("FIELD_NAME", typeof(string));
            ldtValues.Columns.Add("CHAR_VALUE", typeof(string));
            ldtValues.Columns.Add("DATA_TYPE", typeof(int));
            ldtValues.Columns.Add("LOV_TYPE", typeof(int));
            // The table-2 row comes before the table-1 rows, so the VALUES rows given to the save
            // are not grouped by TABLE_ID.
            ldtValues.Rows.Add(2, "SUPPLIER", sSupplier, 1, 0);
            ldtValues.Rows.Add(1, "MATERIAL", sMaterial, 1, 0);
            ldtValues.Rows.Add(1, "INSPECTED_ON", sInspectedOn, 3, 0);
            DataTable ldtLov = new DataTable("CHAR_LOV");
            ldtLov.Columns.Add("CHAR_ID", typeof(long));
            ldtLov.Columns.Add("LOV_ID", typeof(long));
            foreach (long llLov in laLovIds)
            {
                ldtLov.Rows.Add(5, llLov);
            }
            DataSet ldsValues = new DataSet();
            ldsValues.Tables.Add(ldtValues);
            ldsValues.Tables.Add(ldtLov);
            return ldsValues;
        }

        [Fact]
        public void SaveCustomChar_InsertsThenUpdatesAndReplacesTheLovRows()
        {
            TestDatabase.Create();
            // The apostrophe in "O'Neil" is expected back unchanged from the details table for
            // TABLE_ID 2.
            DataSet ldsValues = Values("Steel", "2024-05-01 10:30", "O'Neil", 7, 8);

            new cCustomProperties().SaveCustomChar(100, 0, 1, ref ldsValues);
            CDBManager loDBM = new CDBManager();
            DataRow ldrFirst = loDBM.GetData("SELECT MATERIAL, INSPECTED_ON FROM CUSTOM_OBJECT_CHAR_DETAILS_1 WHERE OBJECT = 0 AND OBJECT_ID = 100 AND OBJECT_REV_NO = 1").Tables[0].Rows[0];
            Assert.Equal("Steel", ldrFirst["MATERIAL"]);
            Assert.Equal(new DateTime(2024, 5, 1, 10, 30, 0), ldrFirst["INSPECTED_ON"]);
            Assert.Equal("O'Neil", loDBM.GetData("SELECT SUPPLIER FROM CUSTOM_OBJECT_CHAR_DETAILS_2 WHERE OBJECT_ID = 100").Tables[0].Rows[0][0]);

            ldsValues = Values("Copper", "", "Acme", 9);
            new cCustomProperties().SaveCustomChar(100, 0, 1, ref ldsValues);
            DataTable ldtSecond = loDBM.GetData("SELECT MATERIAL, INSPECTED_ON FROM CUSTOM_OBJECT_CHAR_DETAILS_1 WHERE OBJECT_ID = 100").Tables[0];
            // A single row shows that the second save updated the first row rather than adding
            // another.
            Assert.Single(ldtSecond.Rows);
            Assert.Equal(new object[] { "Copper", DBNull.Value }, ldtSecond.Rows[0].ItemArray);
            Assert.Equal("Acme", loDBM.GetData("SELECT SUPPLIER FROM CUSTOM_OBJECT_CHAR_DETAILS_2 WHERE OBJECT_ID = 100").Tables[0].Rows[0][0]);
            // Only 9 remains, so the earlier LOV rows 7 and 8 were replaced, not kept alongside.
            Assert.Equal(new[] { 9 }, loDBM.GetData("SELECT LOV_ID FROM CUSTOM_OBJECT_CHAR_LOV_VALUES WHERE OBJECT_ID = 100 AND CHAR_ID = 5").Tables[0].Rows.Cast<DataRow>().Select(r => (int)r[0]));
        }
    }
}
