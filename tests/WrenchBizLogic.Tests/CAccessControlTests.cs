using System;
using System.Data;
using System.IO;
using WrenchSrvShared;
using Xunit;

namespace WrenchBizLogic.Tests
{
    public class CAccessControlTests
    {
        private static CAccessControl NewAccessControl(CBaton voBaton)
        {
            return new CAccessControl(ref voBaton);
        }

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

            DataTable ldtLogin = ldsLogin.Tables["LOGIN_TABLE"];
            Assert.Equal(new[] { "LOGIN_NAME", "PASSWORD", "CLIENT_ID", "SERVER_ID" },
                new[] { ldtLogin.Columns[0].ColumnName, ldtLogin.Columns[1].ColumnName, ldtLogin.Columns[2].ColumnName, ldtLogin.Columns[3].ColumnName });
            Assert.Single(ldtLogin.Rows);
        }

        [Fact]
        public void CreateLicenseTable_RefusesWithoutALicenseFile()
        {
            DataTable ldtLicense = null;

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

            Assert.Throws<ArgumentException>(() => loAccess.ValidateLoginDataSet(ldsLogin));
            ldrLogin["LOGIN_NAME"] = "anna";
            loAccess.ValidateLoginDataSet(ldsLogin);
        }
    }
}
