/*
 * Runs CFileManager against fresh temporary folders and a test database whose rows supply vault
 * paths, the next file id, a chunk size, an upload mode and an upgrade path. Each method reports
 * through an int or ReturnCode and appends messages to a caller-owned error list, so the tests
 * read errors by index in call order. Files written to vaults are checked both on disk and in
 * FILE_INDEX.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using WrenchSrvShared;
using Xunit;

namespace WrenchBizLogic.Tests
{
    public class CFileManagerTests
    {
        private static CFileManager NewFileManager(CBaton voBaton)
        {
            return new CFileManager(ref voBaton);
        }

        private static string NewFolder()
        {
            // A GUID in "N" format, 32 hex digits without hyphens, keeps each test's folder apart
            // under the system temp path.
            string lsPath = Path.Combine(Path.GetTempPath(), "wrench_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lsPath);
            return lsPath;
        }

        [Fact]
        public void GetTempFilePath_GivesAFreeNameOrARandomFile()
        {
            string lsBase = NewFolder();
            string lsTemp = string.Empty;
            List<string> llError = new List<string>();
            CFileManager loFiles = NewFileManager(new CBaton());

            // In mode 1 the result is relative to the base folder. The write below only works
            // because the TEMP folder exists after this call. An existing T_0 file moves the next
            // name on to T_1, and a name climbing out with ".." is refused with -1.
            Assert.Equal(1, loFiles.GetTempFilePath(1, "a.txt", ref lsBase, ref lsTemp, ref llError));
            Assert.Equal(Path.Combine("TEMP", "T_0_a.txt"), lsTemp);
            File.WriteAllText(Path.Combine(lsBase, lsTemp), "x");
            Assert.Equal(1, loFiles.GetTempFilePath(1, "a.txt", ref lsBase, ref lsTemp, ref llError));
            Assert.Equal(Path.Combine("TEMP", "T_1_a.txt"), lsTemp);
            Assert.Equal(-1, loFiles.GetTempFilePath(1, "/../../a.txt", ref lsBase, ref lsTemp, ref llError));

            string lsRoot = lsBase;
            // Mode 2 rewrites the base path itself to its TEMP subfolder and returns a full path
            // there that keeps only the extension.
            Assert.Equal(1, loFiles.GetTempFilePath(2, "a.txt", ref lsBase, ref lsTemp, ref llError));
            Assert.Equal(Path.Combine(lsRoot, "TEMP"), lsBase);
            Assert.StartsWith(lsBase, lsTemp);
            Assert.EndsWith(".txt", lsTemp);
        }
    
        private static string CreateVaults()
        {
            string lsRoot = NewFolder();
            // The vault folders are not created here. File ids start at 100 from SYS_CONFIG, and
            // the user's upload mode is 2.
            TestDatabase.Create(
                "INSERT INTO SERVER_MST (SERVER_ID, SERVER_DESC, SERVER_VAULT_PATH, DISABLED) VALUES (1, 'Main', '" + Path.Combine(lsRoot, "vault1") + "', 0)",
                "INSERT INTO SERVER_MST (SERVER_ID, SERVER_DESC, SERVER_VAULT_PATH, DISABLED) VALUES (2, 'Site', '" + Path.Combine(lsRoot, "vault2") + "', 0)",
                "INSERT INTO SYS_CONFIG (FILE_CHUNK_SIZE, NEXT_FILE_ID) VALUES (4096, 100)",
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, FILE_UPLOAD_MODE) VALUES ('anna', 'Anna', 2)",
                "INSERT INTO NUCLEUS_FILE_VERSION (FILE_NAME, UPGRADE_PATH) VALUES ('client.zip', '" + Path.Combine(lsRoot, "upgrade") + "')");
            return lsRoot;
        }

        [Fact]
        public void MoveFileToVault_CopiesIntoTheServersVaultAndIndexesIt()
        {
            string lsRoot = CreateVaults();
            string lsTemp = Path.Combine(lsRoot, "upload.tmp");
            File.WriteAllText(lsTemp, "drawing");
            int liFirstId = 0, liSecondId = 0;
            List<string> llError = new List<string>();
            CFileManager loFiles = NewFileManager(new CBaton());

            // The same temp file serves both calls, so it is copied rather than moved. Ids are
            // taken in call order, 100 then 101. The stored name is the id, an underscore and the
            // given name inside the chosen server's vault, and FILE_INDEX records that full path
            // with the server id.
            Assert.Equal(1, loFiles.MoveFileToVault(2, lsTemp, "a.dwg", ref liFirstId, ref llError));
            Assert.Equal(1, loFiles.MoveFileToVault(1, lsTemp, "a.dwg", ref liSecondId, ref llError));
            Assert.Equal(new[] { 100, 101 }, new[] { liFirstId, liSecondId });
            Assert.Equal("drawing", File.ReadAllText(Path.Combine(lsRoot, "vault2", "100_a.dwg")));
            DataRow ldrIndex = new CDBManager().GetData("SELECT VAULT_PATH, SERVER_ID FROM FILE_INDEX WHERE FILE_ID = 100").Tables[0].Rows[0];
            Assert.Equal(new object[] { Path.Combine(lsRoot, "vault2", "100_a.dwg"), 2 }, ldrIndex.ItemArray);

            string lsBack = Path.Combine(lsRoot, "back.tmp");
            // Reading back needs the server id, the original name and file id 100 together.
            Assert.Equal(1, loFiles.MoveFileFromVaultToTemp(2, "a.dwg", lsBack, 100, ref llError));
            Assert.Equal("drawing", File.ReadAllText(lsBack));
            Assert.Empty(llError);
        }

        [Fact]
        public void MoveFileToVault_RefusesAMissingFileAndANameOutsideTheVault()
        {
            string lsRoot = CreateVaults();
            string lsTemp = Path.Combine(lsRoot, "upload.tmp");
            File.WriteAllText(lsTemp, "drawing");
            int liFileId = 0;
            List<string> llError = new List<string>();
            CFileManager loFiles = NewFileManager(new CBaton());

            Assert.Equal(-1, loFiles.MoveFileToVault(1, lsTemp + ".missing", "a.dwg", ref liFileId, ref llError));
            // Messages accumulate in one list, so the missing file is index 0 and the refused name
            // index 1. The second text is ArgumentException's message with the parameter name
            // appended.
            Assert.Equal("Unable to move the file to vault. Temporary File could not be found!", llError[0]);
            Assert.Equal(-1, loFiles.MoveFileToVault(1, lsTemp, "/../../x", ref liFileId, ref llError));
            Assert.Equal("Invalid file name (Parameter 'sSourceFileName')", llError[1]);
            Assert.Equal(-1, loFiles.MoveFileFromVaultToTemp(1, "/../../x", lsTemp + ".back", 100, ref llError));
            // The refused read leaves no file written at the root outside the vault.
            Assert.False(File.Exists(Path.Combine(lsRoot, "x")));
        }

        [Fact]
        public void MoveClientFileFromVaultToTemp_CopiesFromTheUpgradePath()
        {
            string lsRoot = CreateVaults();
            Directory.CreateDirectory(Path.Combine(lsRoot, "upgrade"));
            File.WriteAllText(Path.Combine(lsRoot, "upgrade", "client.zip"), "v2");
            List<string> llError = new List<string>();
            CFileManager loFiles = NewFileManager(new CBaton());

            // The source is the UPGRADE_PATH folder of the NUCLEUS_FILE_VERSION row for this name.
            Assert.Equal(1, loFiles.MoveClientFileFromVaultToTemp("client.zip", Path.Combine(lsRoot, "c.tmp"), ref llError));
            Assert.Equal("v2", File.ReadAllText(Path.Combine(lsRoot, "c.tmp")));
        }

        [Fact]
        public void GetClientFileDetails_FailsWithoutRows()
        {
            CreateVaults();
            DataSet ldsFiles = null;
            CFileManager loFiles = NewFileManager(new CBaton());

            Assert.Equal(CEnum.ReturnCode.SUCCESS, loFiles.GetClientFileDetails(ref ldsFiles));
            Assert.Equal("client.zip", ldsFiles.Tables[0].Rows[0]["FILE_NAME"]);
            new CDBManager().ExecuteSQL("DELETE FROM NUCLEUS_FILE_VERSION");
            // With the table emptied the method returns -1, which is cast because no named
            // ReturnCode member is used for it here.
            Assert.Equal((CEnum.ReturnCode)(-1), loFiles.GetClientFileDetails(ref ldsFiles));
        }

        [Fact]
        public void GetUploadDetails_GivesTheUsersModeAndTheChunkSize()
        {
            CreateVaults();
            int liMode = 0, liChunk = 0;
            List<string> llError = new List<string>();
            CFileManager loFiles = NewFileManager(new CBaton());

            // The mode comes from the user's USER_MSTR row and the chunk size from SYS_CONFIG. An
            // unknown login gives -1 and adds an error.
            Assert.Equal(1, loFiles.GetUploadDetails("anna", ref liMode, ref liChunk, ref llError));
            Assert.Equal(new[] { 2, 4096 }, new[] { liMode, liChunk });
            Assert.Equal(-1, loFiles.GetUploadDetails("nobody", ref liMode, ref liChunk, ref llError));
            Assert.NotEmpty(llError);
        }
    }
}
