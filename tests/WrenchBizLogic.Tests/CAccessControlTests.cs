/*
 * Exercises CAccessControl against a test database and an in-memory licence table. Login data is
 * built from the unzipped login schema, zipped again and passed to Login, which fills a licence
 * row and returns a token. ValidateToken, LogOut and getLicenseTable then read or change that same
 * table, which each test passes by ref through every call, so the order of calls is the order in
 * which licences are used. Refusals are checked through return codes, exceptions and the Alert
 * list on the baton given to the constructor.
 */
using System;
using System.Data;
using System.IO;
using WrenchSrvShared;
using Xunit;

namespace WrenchBizLogic.Tests
{
    public class CAccessControlTests
    {
        /// <summary>
        /// The ref applies only to this helper's parameter, so the constructor cannot replace the
        /// caller's variable. Tests read alerts through the baton they passed in.
        /// </summary>
        private static CAccessControl NewAccessControl(CBaton voBaton)
        {
            return new CAccessControl(ref voBaton);
        }

        /// <summary>
        /// UnzipToDataSet fills the data set through its ref argument, which starts as null, and
        /// the helper returns whatever was set.
        /// </summary>
        private static DataSet Unzip(byte[] vbData)
        {
            DataSet ldsData = null;
            new CTools().UnzipToDataSet(vbData, ref ldsData);
            return ldsData;
        }

        [Fact]
        public void CreateLoginSchema_UnzipsToTheLoginTable()
        {
            DataSet ldsLogin = Unzip(NewAccessControl(new CBaton()).CreateLoginSchema());

            // The single row counted below is the blank one that callers fill before zipping the
            // data set again.
            DataTable ldtLogin = ldsLogin.Tables["LOGIN_TABLE"];
            Assert.Equal(new[] { "LOGIN_NAME", "PASSWORD", "CLIENT_ID", "SERVER_ID" },
                new[] { ldtLogin.Columns[0].ColumnName, ldtLogin.Columns[1].ColumnName, ldtLogin.Columns[2].ColumnName, ldtLogin.Columns[3].ColumnName });
            Assert.Single(ldtLogin.Rows);
        }

        [Fact]
        public void CreateLicenseTable_RefusesWithoutALicenseFile()
        {
            DataTable ldtLicense = null;

            // No licence file is placed anywhere by this test, so the call must fail with this
            // exact message instead of returning a table.
            FileNotFoundException loError = Assert.Throws<FileNotFoundException>(() => NewAccessControl(new CBaton()).CreateLicenseTable(ref ldtLicense));
            Assert.Equal("License File Not Found.", loError.Message);
        }

        [Fact]
        public void ValidateLoginDataSet_RefusesAnEmptyLoginName()
        {
            CAccessControl loAccess = NewAccessControl(new CBaton());
            DataSet ldsLogin = Unzip(loAccess.CreateLoginSchema());
            DataRow ldrLogin = ldsLogin.Tables["LOGIN_TABLE"].Rows[0];
            ldrLogin["CLIENT_ID"] = "PC1";
            ldrLogin["SERVER_ID"] = "1";
            ldrLogin["LOGIN_NAME"] = "";

            // Client and server ids are filled, so the empty login name alone decides the refusal.
            // After a name is set, the same data set passes, which the test proves by not
            // throwing.
            Assert.Throws<ArgumentException>(() => loAccess.ValidateLoginDataSet(ldsLogin));
            ldrLogin["LOGIN_NAME"] = "anna";
            loAccess.ValidateLoginDataSet(ldsLogin);
        }
    
        /// <summary>
        /// A licence table in the layout of CreateTableStructure: one licence for server 1 and
        /// one in the common pool (SERVER_ID -1)
        /// </summary>
        private static DataTable NewLicenseTable()
        {
            DataTable ldtLicense = new DataTable();
            ldtLicense.Columns.Add("LICENSE_ID", typeof(int));
            ldtLicense.Columns.Add("LOGIN_NAME", typeof(string));
            ldtLicense.Columns.Add("LOGIN_ID", typeof(string));
            ldtLicense.Columns.Add("IDLE_TIME_OUT", typeof(int));
            ldtLicense.Columns.Add("CLIENT_ID", typeof(string));
            ldtLicense.Columns.Add("LAST_ACCESS_TIME", typeof(DateTime));
            ldtLicense.Columns.Add("SERVER_ID", typeof(int));
            // Rows.Find in the tests needs this primary key. AcceptChanges leaves both rows
            // Unchanged.
            ldtLicense.PrimaryKey = new[] { ldtLicense.Columns["LICENSE_ID"] };
            ldtLicense.Rows.Add(0, null, null, null, null, null, 1);
            ldtLicense.Rows.Add(1, null, null, null, null, null, -1);
            ldtLicense.AcceptChanges();
            return ldtLicense;
        }

        private static void CreateUsers()
        {
            // Passwords are stored as EncryptString output while logins use the plain word, so
            // Login must accept the encrypted form. Each extra user covers one refusal: disabled,
            // validity ended, validity not begun. Only the first is a VIP.
            string lsSecret = new Cryptography().EncryptString("secret");
            TestDatabase.Create(
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, PASSWORD, USERDISABLED, IS_VIP_USER) VALUES ('anna', 'Anna', '" + lsSecret + "', 0, 1)",
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, PASSWORD, USERDISABLED, IS_VIP_USER) VALUES ('bob', 'Bob', '" + lsSecret + "', 0, 0)",
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, PASSWORD, USERDISABLED, IS_VIP_USER) VALUES ('carl', 'Carl', '" + lsSecret + "', 0, 0)",
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, PASSWORD, USERDISABLED) VALUES ('eve', 'Eve', '" + lsSecret + "', 1)",
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, PASSWORD, USERDISABLED, VALID_TO) VALUES ('old', 'Old', '" + lsSecret + "', 0, '2001-01-01')",
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, PASSWORD, USERDISABLED, VALID_FROM) VALUES ('new', 'New', '" + lsSecret + "', 0, '2999-01-01')");
        }

        private static byte[] LoginData(CAccessControl voAccess, string sLoginName, string sPassword, string sClientId)
        {
            DataSet ldsLogin = Unzip(voAccess.CreateLoginSchema());
            // ItemArray follows the schema's column order: login name, password, client id, then
            // the server id as the string "1".
            ldsLogin.Tables["LOGIN_TABLE"].Rows[0].ItemArray = new object[] { sLoginName, sPassword, sClientId, "1" };
            return new CTools().ZipDataSet(ldsLogin);
        }

        [Fact]
        public void Login_ValidateToken_LogOut_RunOnTheLicenceTable()
        {
            CreateUsers();
            CBaton loBaton = new CBaton();
            CAccessControl loAccess = NewAccessControl(loBaton);
            DataTable ldtLicense = NewLicenseTable();
            string lsToken = null;
            string lsToken2 = null;

            // The first two logins fill both rows. The VIP takes row 0, which belongs to server 1,
            // with an idle time-out of 60, and the second lands in pool row 1 with 20.
            Assert.Equal(CEnum.ReturnCode.SUCCESS, loAccess.Login(LoginData(loAccess, "anna", "secret", "PC1"), ref lsToken, ref ldtLicense));
            Assert.Equal(CEnum.ReturnCode.SUCCESS, loAccess.Login(LoginData(loAccess, "bob", "secret", "PC2"), ref lsToken2, ref ldtLicense));
            Assert.Equal("anna", ldtLicense.Rows.Find(0)["LOGIN_NAME"]);
            Assert.Equal(60, ldtLicense.Rows.Find(0)["IDLE_TIME_OUT"]);
            Assert.Equal(20, ldtLicense.Rows.Find(1)["IDLE_TIME_OUT"]);

            CBaton loCaller = new CBaton();
            // Validating on a fresh baton copies the login name and the row's SERVER_ID onto it,
            // so the pool row yields -1.
            NewAccessControl(loCaller).ValidateToken(lsToken2, ref ldtLicense);
            Assert.Equal("bob", loCaller.msLoginName);
            Assert.Equal(-1, loCaller.iServerId);
            Cryptography loCrypto = new Cryptography();
            Assert.Equal("secret", loCrypto.DecryptString(loCrypto.EncryptString("secret")));
            // A string built by nested EncryptString calls but never issued by Login must be
            // refused with this message.
            string lsMadeUp = loCrypto.EncryptString(loCrypto.EncryptString("999,PC2", "20200101000000") + "20200101000000");
            Assert.Equal("Token is Invalid", Assert.Throws<ArgumentException>(() => NewAccessControl(loCaller).ValidateToken(lsMadeUp, ref ldtLicense)).Message);

            string lsToken3 = null;
            // With both rows taken, a third login fails and its reason goes to the first baton's
            // alerts.
            Assert.Equal(CEnum.ReturnCode.FAILED, loAccess.Login(LoginData(loAccess, "carl", "secret", "PC3"), ref lsToken3, ref ldtLicense));
            Assert.Contains("No Free License Available", loBaton.Alert);

            // LogOut clears row 0, which voids the old token and frees the row for the third user,
            // who then gets the non-VIP time-out of 20.
            Assert.Equal(CEnum.ReturnCode.SUCCESS, loAccess.LogOut(lsToken, ref ldtLicense));
            Assert.Equal(DBNull.Value, ldtLicense.Rows.Find(0)["LOGIN_NAME"]);
            Assert.Throws<ArgumentException>(() => NewAccessControl(loCaller).ValidateToken(lsToken, ref ldtLicense));
            Assert.Equal(CEnum.ReturnCode.SUCCESS, loAccess.Login(LoginData(loAccess, "carl", "secret", "PC3"), ref lsToken3, ref ldtLicense));

            DataTable ldtZipped = Unzip(loAccess.getLicenseTable(ldtLicense)).Tables[0];
            Assert.Equal(new object[] { 0, "carl", 20, 1 }, new[] { ldtZipped.Rows[0]["LICENSE_ID"], ldtZipped.Rows[0]["LOGIN_NAME"], ldtZipped.Rows[0]["IDLE_TIME_OUT"], ldtZipped.Rows[0]["SERVER_ID"] });
            Assert.Equal("bob", ldtZipped.Rows[1]["LOGIN_NAME"]);
        }

        [Theory]
        [InlineData("anna", "wrong", "Wrong password. Please try again with the correct password.")]
        [InlineData("eve", "secret", "Your account is disabled by administrator. You are not allowed to login.")]
        [InlineData("old", "secret", "You are not allowed to login after ")]
        [InlineData("new", "secret", "You are not allowed to login before ")]
        [InlineData("nobody", "secret", "Wrong login name. Please try again with a valid login name.")]
        public void Login_RefusesWithItsMessage(string sLoginName, string sPassword, string sMessage)
        {
            CreateUsers();
            CBaton loBaton = new CBaton();
            CAccessControl loAccess = NewAccessControl(loBaton);
            DataTable ldtLicense = NewLicenseTable();
            string lsToken = null;

            Assert.Equal(CEnum.ReturnCode.FAILED, loAccess.Login(LoginData(loAccess, sLoginName, sPassword, "PC1"), ref lsToken, ref ldtLicense));
            // StartsWith is used because the validity messages carry text after their fixed part.
            // The login "nobody" has no USER_MSTR row, and a failed login leaves the token null.
            Assert.StartsWith(sMessage, loBaton.Alert[0]);
            Assert.Null(lsToken);
        }
    }
}
