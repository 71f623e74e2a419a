/*
 * Checks that CProject.GetListofProjects filters orders by the caller's ENABLE_PROJ_SECURITY flag.
 * A login with the flag set sees only the non-enquiry orders listed for it in ORDER_RES. A login
 * without the flag sees every non-enquiry order.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WrenchSrvShared;
using Xunit;

namespace WrenchBizLogic.Tests
{
    public class CProjectTests
    {
        [Fact]
        public void GetListofProjects_WithProjectSecurityOnlyTheUsersProjects()
        {
            TestDatabase.Create(
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, ENABLE_PROJ_SECURITY) VALUES ('anna', 'Anna', 1)",
                "INSERT INTO USER_MSTR (LOGIN_NAME, USER_NAME, ENABLE_PROJ_SECURITY) VALUES ('bob', 'Bob', 0)",
                "INSERT INTO ORDER_MASTER (ORDER_ID, ORDER_NO, ORDER_NAME, PROJECT_ENQUIRY) VALUES (1, 'P1', 'One', 0)",
                "INSERT INTO ORDER_MASTER (ORDER_ID, ORDER_NO, ORDER_NAME, PROJECT_ENQUIRY) VALUES (2, 'P2', 'Two', 0)",
                "INSERT INTO ORDER_MASTER (ORDER_ID, ORDER_NO, ORDER_NAME, PROJECT_ENQUIRY) VALUES (3, 'E3', 'Enquiry', 1)",
                "INSERT INTO ORDER_RES (ORDER_ID, LOGIN_NAME) VALUES (2, 'anna')",
                "INSERT INTO ORDER_RES (ORDER_ID, LOGIN_NAME) VALUES (3, 'anna')");
            CBaton loBaton = new CBaton();
            CProject loProject = new CProject(ref loBaton);
            DataSet ldsProjects = null;
            List<string> llError = new List<string>();

            // Order 3 is assigned to the secured login but is an enquiry (PROJECT_ENQUIRY 1), and
            // order 1 is not assigned to it, so only order 2 remains; the call is expected to
            // return 1.
            Assert.Equal(1, loProject.GetListofProjects(ref ldsProjects, ref llError, "anna"));
            Assert.Equal(new[] { 2 }, ldsProjects.Tables[0].Rows.Cast<DataRow>().Select(r => (int)r["ORDER_ID"]));
            Assert.Equal(1, loProject.GetListofProjects(ref ldsProjects, ref llError, "bob"));
            // Row order is not what is checked here, so the ids are sorted before they are
            // compared.
            Assert.Equal(new[] { 1, 2 }, ldsProjects.Tables[0].Rows.Cast<DataRow>().Select(r => (int)r["ORDER_ID"]).OrderBy(k => k));
        }
    }
}
