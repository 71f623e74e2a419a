/*
 * Checks CFrameWork's lookups against rows put in by TestDatabase.Create: genealogy trees, file
 * lengths, server details and lists, and user lists. Each call returns 1 on success and -1 on
 * failure, fills a DataSet or values by ref, and collects messages in a list or on the baton's
 * Alert. Row order is never asserted, so keys are sorted before comparing.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WrenchSrvShared;
using Xunit;

namespace WrenchBizLogic.Tests
{
    public class CFrameWorkTests
    {
        private static CFrameWork NewFrameWork(CBaton voBaton)
        {
            return new CFrameWork(ref voBaton);
        }

        private static void CreateGenealogy()
        {
            // Keys 1, 2 and 3 form one chain under object 3, with parent -1 marking the root. Key
            // 9 is a separate root under object 4 that must stay out of object 3's list. Every key
            // also has a DP_LEVEL_DOC row.
            TestDatabase.Create(
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, LEVEL_DESCRIPTION, LVL_CODE_DISP_STRING) VALUES (1, -1, 0, 'R', 3, 'Root', 'R')",
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, LEVEL_DESCRIPTION, LVL_CODE_DISP_STRING) VALUES (2, 1, 1, 'A', 3, 'Area', 'R-A')",
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, LEVEL_DESCRIPTION, LVL_CODE_DISP_STRING) VALUES (3, 2, 2, 'B', 3, 'Block', 'R-A-B')",
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, LEVEL_DESCRIPTION, LVL_CODE_DISP_STRING) VALUES (9, -1, 0, 'X', 4, 'Other', 'X')",
                "INSERT INTO DP_LEVEL_DOC (GENO_KEY, SHEET_SIZE_ID, GENO_CORRES) VALUES (1, 1, 0)",
                "INSERT INTO DP_LEVEL_DOC (GENO_KEY, SHEET_SIZE_ID, GENO_CORRES) VALUES (2, 2, 0)",
                "INSERT INTO DP_LEVEL_DOC (GENO_KEY, SHEET_SIZE_ID, GENO_CORRES) VALUES (3, 3, 1)",
                "INSERT INTO DP_LEVEL_DOC (GENO_KEY, SHEET_SIZE_ID, GENO_CORRES) VALUES (9, 1, 0)");
        }

        [Fact]
        public void GetGeneologyList_ReturnsTheWholeTreeByObjectOrFromAKey()
        {
            CreateGenealogy();
            CBaton loBaton = new CBaton();
            DataSet ldsGenealogy = null;
            List<string> llMsg = new List<string>();

            // By object, all three keys of object 3 come back without key 9, each with its stored
            // display string.
            Assert.Equal(1, NewFrameWork(loBaton).GetGeneologyList((int)CEnum.GenoSpecifier.GENO_OBJECT, 3, ref ldsGenealogy, ref llMsg));
            Assert.Equal(new[] { 1, 2, 3 }, ldsGenealogy.Tables[0].Rows.Cast<DataRow>().Select(r => (int)r["GENO_KEY"]).OrderBy(k => k));
            Assert.Equal("R-A-B", ldsGenealogy.Tables[0].Select("GENO_KEY = 3")[0]["LVL_CODE_DISP_STRING"]);

            // By key, the result is that key and its descendants, 2 and 3, but not the root 1.
            Assert.Equal(1, NewFrameWork(loBaton).GetGeneologyList((int)CEnum.GenoSpecifier.GENO_KEY, 2, ref ldsGenealogy, ref llMsg));
            Assert.Equal(new[] { 2, 3 }, ldsGenealogy.Tables[0].Rows.Cast<DataRow>().Select(r => (int)r["GENO_KEY"]).OrderBy(k => k));
        }

        [Fact]
        public void GetGeneologyList_BadSpecifierIsReported()
        {
            CBaton loBaton = new CBaton();
            DataSet ldsGenealogy = null;
            List<string> llMsg = new List<string>();

            // No data is set up. Specifier 7 is neither the object nor the key specifier, and it
            // yields -1 and an alert.
            Assert.Equal(-1, NewFrameWork(loBaton).GetGeneologyList(7, 1, ref ldsGenealogy, ref llMsg));
            Assert.Contains("Invalid Specifier", loBaton.Alert);
        }
    
        [Fact]
        public void GetFileInfo_GivesTheLengthOfAFileThatExists()
        {
            string lsFile = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(lsFile, "12345");
            long llLength = -1;
            List<string> llError = new List<string>();

            // Five characters written by WriteAllText give 5 bytes. For a missing file the length
            // is reset from 5 to 0 as well as returning -1.
            Assert.Equal(1, NewFrameWork(new CBaton()).GetFileInfo(lsFile, ref llLength, ref llError));
            Assert.Equal(5, llLength);
            Assert.Equal(-1, NewFrameWork(new CBaton()).GetFileInfo(lsFile + ".missing", ref llLength, ref llError));
            Assert.Equal(0, llLength);
        }
    
        private static void CreateServersAndUsers()
        {
            // Server 1's vault path lacks a trailing backslash, server 2's has one, and server 3
            // is disabled. The users cover five cases: no validity window, a window around the
            // present, a window that has ended, a window not yet begun, and a disabled account.
            TestDatabase.Create(
                "INSERT INTO SERVER_MST (SERVER_ID, SERVER_DESC, SERVER_URL, ALTERNATE_SERVER_URL, SERVER_VAULT_PATH, DISABLED, CLIENT_LIC_NO) VALUES (1, 'Main', 'http://main', 'http://alt', 'C:\\Vault', 0, 2)",
                "INSERT INTO SERVER_MST (SERVER_ID, SERVER_DESC, SERVER_URL, ALTERNATE_SERVER_URL, SERVER_VAULT_PATH, DISABLED, CLIENT_LIC_NO) VALUES (2, 'Site', 'http://site', '', 'D:\\Vault\\', 0, 1)",
                "INSERT INTO SERVER_MST (SERVER_ID, SERVER_DESC, SERVER_URL, SERVER_VAULT_PATH, DISABLED, CLIENT_LIC_NO) VALUES (3, 'Old', 'http://old', 'E:\\Vault', 1, 0)",
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, PASSWORD, USERDISABLED, EXT_MAIL_ID) VALUES ('anna', 'Anna', 'x', 0, 'anna@example.com')",
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, VALID_FROM, VALID_TO, USERDISABLED) VALUES ('bob', 'Bob', '2000-01-01', '2999-01-01', 0)",
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, VALID_TO, USERDISABLED) VALUES ('carl', 'Carl', '2001-01-01', 0)",
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, VALID_FROM, USERDISABLED) VALUES ('dora', 'Dora', '2999-01-01', 0)",
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, USERDISABLED) VALUES ('eve', 'Eve', 1)");
        }

        [Fact]
        public void GetServerDetails_GivesTheVaultPathWithItsTrailingBackslash()
        {
            CreateServersAndUsers();
            string lsName = null, lsUrl = null, lsAlternate = null, lsVault = null;
            List<string> llError = new List<string>();

            Assert.Equal(1, NewFrameWork(new CBaton()).GetServerDetails(1, ref lsName, ref lsUrl, ref lsAlternate, ref lsVault, ref llError));
            // The backslash is appended only when missing. Server 1's path gains it, server 2's
            // stays as stored, and the unknown id 9 gives -1.
            Assert.Equal(new[] { "Main", "http://main", "http://alt", "C:\\Vault\\" }, new[] { lsName, lsUrl, lsAlternate, lsVault });
            Assert.Equal(1, NewFrameWork(new CBaton()).GetServerDetails(2, ref lsName, ref lsUrl, ref lsAlternate, ref lsVault, ref llError));
            Assert.Equal("D:\\Vault\\", lsVault);
            Assert.Equal(-1, NewFrameWork(new CBaton()).GetServerDetails(9, ref lsName, ref lsUrl, ref lsAlternate, ref lsVault, ref llError));
        }

        [Fact]
        public void GetServerList_LeavesOutDisabledServers()
        {
            CreateServersAndUsers();
            DataSet ldsServers = null;
            List<string> llError = new List<string>();

            Assert.Equal(1, NewFrameWork(new CBaton()).GetServerList(ref ldsServers, ref llError));
            // Only enabled servers 1 and 2 remain; disabled server 3 is left out.
            Assert.Equal(new[] { 1, 2 }, ldsServers.Tables[0].Rows.Cast<DataRow>().Select(r => (int)r["SERVER_ID"]).OrderBy(k => k));
        }

        [Fact]
        public void GetListofUsers_LeavesOutUsersOutsideTheirValidityOrDisabled()
        {
            CreateServersAndUsers();
            DataSet ldsUsers = null;
            List<string> llError = new List<string>();

            Assert.Equal(1, NewFrameWork(new CBaton()).GetListofUsers(ref ldsUsers, ref llError));
            // Only the user without a window and the one inside it remain. Ended, not-yet-valid
            // and disabled users are dropped.
            Assert.Equal(new[] { "anna", "bob" }, ldsUsers.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["LOGIN_NAME"]).OrderBy(k => k));
        }

        [Fact]
        public void GetUserInformations_GivesTheBatonUser()
        {
            CreateServersAndUsers();
            CBaton loBaton = new CBaton();
            // The baton's name is upper case while the stored login is lower case, so the lookup
            // must match regardless of case in this setup.
            loBaton.msLoginName = "ANNA";
            DataSet ldsUser = null;
            List<string> llError = new List<string>();

            Assert.Equal(1, NewFrameWork(loBaton).GetUserInformations(ref ldsUser, ref llError));
            // Exactly one row comes back for the baton's user, carrying that user's EXT_MAIL_ID.
            Assert.Single(ldsUser.Tables[0].Rows);
            Assert.Equal("anna@example.com", ldsUser.Tables[0].Rows[0]["EXT_MAIL_ID"]);
        }
    }
}
