/*
 * Tests cMailManagement against a database rebuilt for each test with three users, documents 100
 * and 200, two associations of document 100 and one file row. The tests cover the shape of the
 * mail template, and check that SendMail queues one MAIL_QUEUE row per To and CC name with the
 * name turned into the user's EXT_MAIL_ID. They also cover SendMail's refusals, the specter-file
 * lookup and GetDocumentType. MailInfo fills a template for SendMail, and Queue reads back what
 * SendMail wrote.
 */
using System;
using System.Data;
using System.Linq;
using WrenchSrvShared;
using Xunit;

namespace WrenchBizLogic.Tests
{
    public class cMailManagementTests
    {
        [Fact]
        public void CreateMailDatasetTemplate_GivesToCcAndAttachments()
        {
            // The DataSet goes in as null by ref, and the test expects the method to create it.
            DataSet ldsMail = null;

            new cMailManagement().CreateMailDatasetTemplate(ref ldsMail);

            // The table order is asserted, so the positions 0 to 2 of To, CC and ATTACHMENTS are
            // part of what is checked.
            Assert.Equal(new[] { "To", "CC", "ATTACHMENTS" }, new[] { ldsMail.Tables[0].TableName, ldsMail.Tables[1].TableName, ldsMail.Tables[2].TableName });
            Assert.Equal(typeof(int), ldsMail.Tables["To"].Columns["MAIL_STATUS"].DataType);
            Assert.Equal(typeof(int), ldsMail.Tables["ATTACHMENTS"].Columns["REVISION_NO"].DataType);
        }
    
        private static void CreateDocuments()
        {
            TestDatabase.Create(
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, EXT_MAIL_ID) VALUES ('anna', 'Anna', 'anna@example.com')",
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, EXT_MAIL_ID) VALUES ('bob', 'Bob', 'bob@example.com')",
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, EXT_MAIL_ID) VALUES ('carl', 'Carl', 'carl@example.com')",
                "INSERT INTO DOC_INFO (IDOC_ID, REVISION_NO, GENO_KEY) VALUES (100, 0, 1)",
                "INSERT INTO DOC_INFO (IDOC_ID, REVISION_NO, GENO_KEY) VALUES (200, 0, 2)",
                "INSERT INTO DP_LEVEL_DOC (GENO_KEY, SPECTER_DISPOSITION, DISTRIBUTION_OPTION) VALUES (1, 1, 2)",
                "INSERT INTO DP_LEVEL_DOC (GENO_KEY) VALUES (2)",
                "INSERT INTO DOC_INFO_ASSO (DOC_ID_ASSO, DESCRIPTION, LINK_OBJECT_ID, LINK_OBJECT_REV_NO, LINK_OBJECT_TYPE, ASSOCIATION_TYPE) VALUES (150, 'plot', 100, 0, 'DOC', 4)",
                "INSERT INTO DOC_INFO_ASSO (DOC_ID_ASSO, DESCRIPTION, LINK_OBJECT_ID, LINK_OBJECT_REV_NO, LINK_OBJECT_TYPE, ASSOCIATION_TYPE) VALUES (160, 'series', 100, 0, 'DOC', 6)",
                "INSERT INTO DOC_INFO_FILE (FILE_ID) VALUES (170)");
        }

        /// <summary>
        /// Each To or CC row is a login name, 0 and an empty string in the template's column order,
        /// and each attachment row is a document id with revision 0. The login names must match the
        /// USER_MSTR rows seeded above.
        /// </summary>
        private static DataSet MailInfo(string[] saTo, string[] saCc, params int[] iaAttachments)
        {
            DataSet ldsMail = null;
            new cMailManagement().CreateMailDatasetTemplate(ref ldsMail);
            foreach (string lsTo in saTo)
            {
                ldsMail.Tables["To"].Rows.Add(lsTo, 0, "");
            }
            foreach (string lsCc in saCc)
            {
                ldsMail.Tables["CC"].Rows.Add(lsCc, 0, "");
            }
            foreach (int liDoc in iaAttachments)
            {
                ldsMail.Tables["ATTACHMENTS"].Rows.Add(liDoc, 0);
            }
            return ldsMail;
        }

        private static DataTable Queue()
        {
            return new CDBManager().GetData("SELECT RECIPIENT, IS_CC, HAVE_ATTACHMENT, OBJECT_TYPE, OBJECT_ID, OPERATION_ID, SUBJECT FROM MAIL_QUEUE ORDER BY RECIPIENT").Tables[0];
        }

        [Fact]
        public void SendMail_QueuesOneMailPerToAndCcRow()
        {
            CreateDocuments();

            new cMailManagement().SendMail("admin@example.com", MailInfo(new[] { "anna", "bob" }, new[] { "carl" }, 100), "Issued", "Doc 100 is issued", 1, "DOC", 100, 5);

            DataTable ldtQueue = Queue();
            // Carl comes from the CC table and is expected with IS_CC 1, while the To rows get 0.
            Assert.Equal(new[] { "anna@example.com/0", "bob@example.com/0", "carl@example.com/1" }, ldtQueue.Rows.Cast<DataRow>().Select(r => r["RECIPIENT"] + "/" + r["IS_CC"]));
            // After Skip(2), the row reads HAVE_ATTACHMENT -1, OBJECT_TYPE 7 for "DOC", OBJECT_ID
            // 100, OPERATION_ID 5 and SUBJECT "Issued". The flag is -1 even though document 100 is
            // attached.
            Assert.Equal(new object[] { -1, 7, 100, 5, "Issued" }, ldtQueue.Rows[0].ItemArray.Skip(2).ToArray());
        }

        [Fact]
        public void SendMail_WithSpecterFilesOfOperation12SetsTheAttachmentFlag()
        {
            CreateDocuments();

            // This call sends the same document as the previous test but with operation 12, and
            // here HAVE_ATTACHMENT is expected to be 1 instead of -1.
            new cMailManagement().SendMail("admin@example.com", MailInfo(new[] { "anna" }, new string[0], 100), "Issued", "With plot", 1, "DOC", 100, 12);

            Assert.Equal(1, Queue().Rows[0]["HAVE_ATTACHMENT"]);
        }

        [Fact]
        public void SendMail_RefusesABadTypeAndNoAddress()
        {
            CreateDocuments();
            cMailManagement loMail = new cMailManagement();

            // An unknown object type "XYZ" and empty To and CC tables each throw a plain Exception
            // with the message asserted here.
            Assert.Equal("Invalid Object Type...", Assert.Throws<Exception>(() => loMail.SendMail("admin", MailInfo(new[] { "anna" }, new string[0]), "S", "M", 1, "XYZ", 100, 5)).Message);
            Assert.Equal("No address found to send mail...", Assert.Throws<Exception>(() => loMail.SendMail("admin", MailInfo(new string[0], new string[0]), "S", "M", 1, "DOC", 100, 5)).Message);
            // Neither refused call may leave a row in MAIL_QUEUE.
            Assert.Empty(Queue().Rows);
        }

        [Fact]
        public void Get_SpecterFileConfiguration_GivesTheDispositionAndTheAssociatedFiles()
        {
            CreateDocuments();
            cMailManagement loMail = new cMailManagement();
            DataSet ldsSpecter = null;
            string lsErr = string.Empty;

            // A return of 1 means success. Tables[0] then holds the disposition 1 and distribution
            // option 2 of genealogy key 1, and Tables[1] lists association 150 but not 160.
            Assert.Equal(1, loMail.Get_SpecterFileConfiguration(100, -1, ref ldsSpecter, ref lsErr));
            Assert.Equal(new object[] { 1, 2 }, ldsSpecter.Tables[0].Rows[0].ItemArray);
            Assert.Equal(new[] { 150 }, ldsSpecter.Tables[1].Rows.Cast<DataRow>().Select(r => (int)r["DOC_ID_ASSO"]));

            // Failures return -1 and put the reason in the ref string. Document 999 does not
            // exist, and document 200 exists but its genealogy key 2 has no disposition.
            Assert.Equal(-1, loMail.Get_SpecterFileConfiguration(999, 0, ref ldsSpecter, ref lsErr));
            Assert.Equal("Supplied document given is not existing, it may be removed from 'WRENCH'", lsErr);
            Assert.Equal(-1, loMail.Get_SpecterFileConfiguration(200, 0, ref ldsSpecter, ref lsErr));
            Assert.Equal("Specter file disposition is not defined in corresponding document genealogy", lsErr);
        }

        [Fact]
        public void GetDocumentType_FindsEachTypeInItsTable()
        {
            CreateDocuments();
            cMailManagement loMail = new cMailManagement();

            // The second argument names the type to check. The result is that type when the id is
            // in that type's table and INVALID otherwise, so 150 is INVALID as a DOCUMENT and 100
            // is INVALID as a MAILAttachment.
            Assert.Equal(CEnum.DocumentType.DOCUMENT, loMail.GetDocumentType(100, CEnum.DocumentType.DOCUMENT));
            Assert.Equal(CEnum.DocumentType.ADDENDUM, loMail.GetDocumentType(150, CEnum.DocumentType.ADDENDUM));
            Assert.Equal(CEnum.DocumentType.DOC_SERIES, loMail.GetDocumentType(160, CEnum.DocumentType.DOC_SERIES));
            Assert.Equal(CEnum.DocumentType.USERDOCUMENT, loMail.GetDocumentType(170, CEnum.DocumentType.USERDOCUMENT));
            Assert.Equal(CEnum.DocumentType.INVALID, loMail.GetDocumentType(150, CEnum.DocumentType.DOCUMENT));
            Assert.Equal(CEnum.DocumentType.INVALID, loMail.GetDocumentType(100, CEnum.DocumentType.MAILAttachment));
        }
    }
}
