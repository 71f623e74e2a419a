using System.Data;
using Xunit;

namespace WrenchBizLogic.Tests
{
    public class cMailManagementTests
    {
        [Fact]
        public void CreateMailDatasetTemplate_GivesToCcAndAttachments()
        {
            DataSet ldsMail = null;

            new cMailManagement().CreateMailDatasetTemplate(ref ldsMail);

            Assert.Equal(new[] { "To", "CC", "ATTACHMENTS" }, new[] { ldsMail.Tables[0].TableName, ldsMail.Tables[1].TableName, ldsMail.Tables[2].TableName });
            Assert.Equal(typeof(int), ldsMail.Tables["To"].Columns["MAIL_STATUS"].DataType);
            Assert.Equal(typeof(int), ldsMail.Tables["ATTACHMENTS"].Columns["REVISION_NO"].DataType);
        }
    }
}
