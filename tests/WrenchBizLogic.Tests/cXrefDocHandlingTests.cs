/*
 * Tests cXrefDocHandling for drawing 10 revision 0 and its xrefs. CreateDrawings seeds one
 * genealogy level, sheet size A1, documents 10 to 13 with their versions, and an existing link
 * from 10 to 13. Xrefs builds the FILES table: xrefs 11 and 12 are known and first-level, while
 * deep.dwg is unknown, with zeros. DocDetails points CREATION_DATA and SOURCE_DATA at document 10
 * revision 0, and Rows flattens query results for comparison.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WrenchSrvShared;
using Xunit;

namespace WrenchBizLogic.Tests
{
    public class cXrefDocHandlingTests
    {
        private static void CreateDrawings()
        {
            // The link from 10 to 13 is not among the xrefs, so 13 is the one expected in
            // DELETED_LIST. The versions 3, 5 and 2 of documents 10, 11 and 12 are what
            // InsertXrefVersions is expected to copy.
            TestDatabase.Create(
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, GENEALOGY_STRING) VALUES (1, -1, 0, 'DWG', 0, 'DWG')",
                "INSERT INTO DOC_SIZE_MSTR (SHT_SIZE, SHT_DESC) VALUES (1, 'A1')",
                "INSERT INTO DOC_LINK_DEFAULTS (GENO_KEY, SHT_SIZE) VALUES (1, 1)",
                "INSERT INTO DOC_INFO (IDOC_ID, REVISION_NO, VERSION_NO, GENO_KEY, DOC_NO, LINK_NAME, SHEET_SIZE) VALUES (10, 0, 3, 1, 'MAIN', 'main.dwg', 1)",
                "INSERT INTO DOC_INFO (IDOC_ID, REVISION_NO, VERSION_NO, GENO_KEY, DOC_NO, LINK_NAME, SHEET_SIZE) VALUES (11, 0, 5, 1, 'BORDER', 'border.dwg', 1)",
                "INSERT INTO DOC_INFO (IDOC_ID, REVISION_NO, VERSION_NO, GENO_KEY, DOC_NO, LINK_NAME, SHEET_SIZE) VALUES (12, 1, 2, 1, 'GRID', 'grid.dwg', 1)",
                "INSERT INTO DOC_INFO (IDOC_ID, REVISION_NO, VERSION_NO, GENO_KEY, DOC_NO, LINK_NAME, SHEET_SIZE) VALUES (13, 0, 1, 1, 'OLD', 'old.dwg', 1)",
                "INSERT INTO DOC_INFO_LINKS (IDOC_ID, REVISION_NO, X_IDOC_ID, X_REVISION_NO) VALUES (10, 0, 13, 0)");
        }

        private static DataSet Xrefs()
        {
            DataTable ldtFiles = new DataTable("FILES");
            ldtFiles.Columns.Add("FILE_NAME", typeof(string));
            ldtFiles.Columns.Add("FILE_PATH", typeof(string));
            ldtFiles.Columns.Add("IDOC_ID", typeof(int));
            ldtFiles.Columns.Add("REVISION_NO", typeof(int));
            ldtFiles.Columns.Add("WRENCH_STATUS", typeof(int));
            ldtFiles.Columns.Add("REQUIRED", typeof(int));
            ldtFiles.Columns.Add("IS_FIRST_LEVEL", typeof(int));
            ldtFiles.Columns.Add("IS_ROOT", typeof(int));
            ldtFiles.Rows.Add("BORDER.DWG", "C:\\xrefs\\border.dwg", 11, 0, 1, 1, 1, 0);
            ldtFiles.Rows.Add("grid.dwg", "C:\\xrefs\\grid.dwg", 12, 1, 1, 1, 1, 0);
            // This row has IDOC_ID 0, WRENCH_STATUS 0 and IS_FIRST_LEVEL 0, and no link row is
            // expected for it.
            ldtFiles.Rows.Add("deep.dwg", "C:\\xrefs\\deep.dwg", 0, 0, 0, 0, 0, 0);
            DataSet ldsXrefs = new DataSet();
            ldsXrefs.Tables.Add(ldtFiles);
            return ldsXrefs;
        }

        /// <summary>
        /// iMode goes into CREATION_DATA.MODE, and every test passes 1.
        /// </summary>
        private static DataSet DocDetails(int iMode)
        {
            DataSet ldsDetails = new DataSet();
            DataTable ldtCreation = ldsDetails.Tables.Add("CREATION_DATA");
            ldtCreation.Columns.Add("MODE", typeof(int));
            ldtCreation.Columns.Add("MAIN_IDOC_ID", typeof(int));
            ldtCreation.Columns.Add("MAIN_IREV_NO", typeof(int));
            ldtCreation.Rows.Add(iMode, 10, 0);
            DataTable ldtSource = ldsDetails.Tables.Add("SOURCE_DATA");
            ldtSource.Columns.Add("IDOC_ID", typeof(int));
            ldtSource.Columns.Add("IREV_NO", typeof(int));
            ldtSource.Rows.Add(10, 0);
            return ldsDetails;
        }

        private static string[] Rows(string sSQL)
        {
            // Each row is joined with "/", so the row 10, 0, 11, 0 becomes "10/0/11/0".
            return new CDBManager().GetData(sSQL).Tables[0].Rows.Cast<DataRow>().Select(r => string.Join("/", r.ItemArray)).ToArray();
        }

        [Fact]
        public void Create_Relation_LinksTheFirstLevelXrefsOnce()
        {
            CreateDrawings();
            List<string> llMsg = new List<string>();
            cXrefDocHandling loXref = new cXrefDocHandling();

            loXref.Create_Relation(Xrefs(), DocDetails(1), false, ref llMsg);
            loXref.Create_Relation(Xrefs(), DocDetails(1), false, ref llMsg);

            Assert.Equal(new[] { "10/0/11/0", "10/0/12/1" }, Rows("SELECT IDOC_ID, REVISION_NO, X_IDOC_ID, X_REVISION_NO FROM DOC_INFO_LINKS ORDER BY X_IDOC_ID"));
            Assert.Equal(new[] { "BORDER.DWG/C:\\xrefs\\border.dwg", "grid.dwg/C:\\xrefs\\grid.dwg" }, Rows("SELECT LINK_FILE_NAME, LINK_FILE_LOCATION FROM DOC_INFO_LINKS_LOCATIONS ORDER BY LINK_FILE_NAME"));

            // With true as the third argument, each location is expected to be the bare file name
            // instead of the full path, still with one row per xref.
            loXref.Create_Relation(Xrefs(), DocDetails(1), true, ref llMsg);
            Assert.Equal(new[] { "BORDER.DWG/BORDER.DWG", "grid.dwg/grid.dwg" }, Rows("SELECT LINK_FILE_NAME, LINK_FILE_LOCATION FROM DOC_INFO_LINKS_LOCATIONS ORDER BY LINK_FILE_NAME"));
            Assert.Empty(llMsg);
        }

        [Fact]
        public void Create_Relation_RefusesIncompleteData()
        {
            List<string> llMsg = new List<string>();
            DataSet ldsXrefs = Xrefs();
            // Emptying FILES alone is expected to throw "Incomplete data." This test does not
            // rebuild the database.
            ldsXrefs.Tables["FILES"].Rows.Clear();

            Assert.Equal("Incomplete data.", Assert.Throws<Exception>(() => new cXrefDocHandling().Create_Relation(ldsXrefs, DocDetails(1), false, ref llMsg)).Message);
        }

        [Fact]
        public void CreateXref_Detail_Table_FillsTheFileListAndTheLinksInTheDatabase()
        {
            CreateDrawings();
            DataSet ldsLinks = null;

            // The links DataSet goes in as null by ref and comes back with the tables
            // FILE_LINK_LIST, DELETED_LIST and DB_LINK_LIST.
            new cXrefDocHandling().CreateXref_Detail_Table(Xrefs(), ref ldsLinks, DocDetails(1));

            DataTable ldtFiles = ldsLinks.Tables["FILE_LINK_LIST"];
            // The row for BORDER.DWG takes DOC_NO "BORDER" and GENEALOGY_STRING "DWG" from the
            // database rather than from FILES.
            Assert.Equal(new object[] { 1, "BORDER", "DWG" }, new[] { ldtFiles.Rows[0]["WRENCH_STATUS"], ldtFiles.Rows[0]["DOC_NO"], ldtFiles.Rows[0]["GENEALOGY_STRING"] });
            // The unknown deep.dwg keeps its file name as DOC_NO and is expected with sheet
            // description A1.
            Assert.Equal(new object[] { 0, "deep.dwg", "A1" }, new[] { ldtFiles.Rows[2]["WRENCH_STATUS"], ldtFiles.Rows[2]["DOC_NO"], ldtFiles.Rows[2]["SHT_DESC"] });
            // Document 13 is both the stored link and the one expected as deleted.
            Assert.Equal(new[] { 13 }, ldsLinks.Tables["DELETED_LIST"].Rows.Cast<DataRow>().Select(r => (int)r["IDOC_ID"]));
            Assert.Equal(new[] { 13 }, ldsLinks.Tables["DB_LINK_LIST"].Rows.Cast<DataRow>().Select(r => (int)r["IDOC_ID"]));
        }

        [Fact]
        public void InsertXrefVersions_WritesTheVersionsFromDocInfo()
        {
            CreateDrawings();

            // The expected rows pair the parent's version 3 with versions 5 and 2 read from
            // DOC_INFO, because FILES has no version column. No row is expected for deep.dwg.
            new cXrefDocHandling().InsertXrefVersions(Xrefs(), DocDetails(1));

            Assert.Equal(new[] { "10/0/3/11/0/5", "10/0/3/12/1/2" }, Rows("SELECT IDOC_ID, REVISION_NO, VERSION_NO, X_IDOC_ID, X_REVISION_NO, X_VERSION_NO FROM DOC_INFO_LINKS_VERSIONS ORDER BY X_IDOC_ID"));
        }
    }
}
