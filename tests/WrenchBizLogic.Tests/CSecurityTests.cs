/*
 * Exercises CSecurity against a seeded test database: permission checks on documents, projects,
 * genealogy levels and modules, the workflow stage check, and the saving of security data sets.
 * Every test seeds through TestDatabase.Create, directly or through CreateDocuments or
 * CreateLevels, and then adds rows with CDBManager.ExecuteSQL, so the later inserts build on that
 * seed. The DataSet overloads write OBJECT_PERMISSION and SEC_MESSAGE into each row of the
 * caller's table, and the tests expect false when any row is refused. The single-id overloads
 * return a bool and append each refusal to the caller's list. Objects, Levels and Security build
 * the inputs; Permission and Read read the results back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace WrenchBizLogic.Tests
{
    public class CSecurityTests
    {
        /// <summary>
        /// Builds the input the DataSet overloads take: one table with an int OBJECT_ID column and
        /// one row per given id. No primary key is set here, yet Permission and the tests look rows
        /// up with Rows.Find, which needs one, so those lookups are made only after a checked call
        /// has run on the table.
        /// </summary>
        private static DataSet Objects(params int[] iaObjectIds)
        {
            DataTable ldtObjects = new DataTable();
            ldtObjects.Columns.Add("OBJECT_ID", typeof(int));
            foreach (int liId in iaObjectIds)
            {
                ldtObjects.Rows.Add(liId);
            }
            DataSet ldsObjects = new DataSet();
            ldsObjects.Tables.Add(ldtObjects);
            return ldsObjects;
        }

        /// <summary>
        /// Reads the OBJECT_PERMISSION that a check wrote into the row with this key; the tests
        /// expect 1 for granted and 0 for refused. Find returns null for an absent key, so an id
        /// not in the set ends in a NullReferenceException rather than a failed assertion.
        /// </summary>
        private static int Permission(DataSet vdsObjects, int iObjectId)
        {
            return (int)vdsObjects.Tables[0].Rows.Find(iObjectId)["OBJECT_PERMISSION"];
        }

        /// <summary>
        /// The first login's user row decides on its own (CAN_ADD 1, CAN_RELEASE 0). The second
        /// login's user row holds NULL rights, so its two groups decide: both grant CAN_ADD, but
        /// only group 10 grants CAN_RELEASE and the check still throws, so one refusing group is
        /// enough to refuse.
        /// </summary>
        [Fact]
        public void ValidatePermission_UserRowFirstThenAllGroups()
        {
            TestDatabase.Create(
                "INSERT INTO SEC_LEVEL_DOC_USER (GENO_KEY, LOGIN_NAME, CAN_ADD, CAN_RELEASE) VALUES (1, 'anna', 1, 0)",
                "INSERT INTO SEC_LEVEL_DOC_USER (GENO_KEY, LOGIN_NAME, CAN_ADD, CAN_RELEASE) VALUES (1, 'bob', NULL, NULL)",
                "INSERT INTO USERS_IN_GROUP (GROUP_CODE, LOGIN_NAME) VALUES (10, 'bob')",
                "INSERT INTO USERS_IN_GROUP (GROUP_CODE, LOGIN_NAME) VALUES (11, 'bob')",
                "INSERT INTO SEC_LEVEL_DOC_USER_GRP (GENO_KEY, USER_GROUP_ID, CAN_ADD, CAN_RELEASE) VALUES (1, 10, 1, 1)",
                "INSERT INTO SEC_LEVEL_DOC_USER_GRP (GENO_KEY, USER_GROUP_ID, CAN_ADD, CAN_RELEASE) VALUES (1, 11, 1, 0)");
            CSecurity loSecurity = new CSecurity();

            // These calls pass as long as nothing is thrown.
            loSecurity.ValidatePermission("anna", 1, "CAN_ADD");
            loSecurity.ValidatePermission("bob", 1, "CAN_ADD");
            Assert.Equal("Unable to Add Document.User Does not have Release permission in the Genealogy.",
                Assert.Throws<ApplicationException>(() => loSecurity.ValidatePermission("anna", 1, "CAN_RELEASE")).Message);
            Assert.Throws<ApplicationException>(() => loSecurity.ValidatePermission("bob", 1, "CAN_RELEASE"));
            // A login with neither a user row nor any group row gets a distinct error rather than
            // the plain refusal.
            Assert.Equal("Unexpected Error :Security Setting for the User is Missing",
                Assert.Throws<ApplicationException>(() => loSecurity.ValidatePermission("carl", 1, "CAN_ADD")).Message);
            // A permission name that is not a bare column name is turned down with
            // ArgumentException, not with the ApplicationException used for refusals.
            Assert.Equal("Invalid Permission Type",
                Assert.Throws<ArgumentException>(() => loSecurity.ValidatePermission("anna", 1, "CAN_ADD FROM X--")).Message);
        }

        /// <summary>
        /// Seeds two genealogy levels, root 1 and its child 2, with document 100 on level 1 and
        /// document 101 on level 2. The first login has only object rows for OBJECT_TYPE 15
        /// (CAN_DELETE 1 on 100, 0 on 101). The second login has only genealogy rows: level 1
        /// grants CAN_DELETE and CAN_ADD, and level 2 grants neither. The FUNC_ID 1 module rows
        /// give CAN_ADD to the first login and not to the second.
        /// </summary>
        private static void CreateDocuments()
        {
            TestDatabase.Create(
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, GENEALOGY_STRING) VALUES (1, -1, 0, 'R', 0, 'ROOT')",
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, GENEALOGY_STRING) VALUES (2, 1, 1, 'A', 0, 'ROOT-A')",
                "INSERT INTO DOC_INFO (IDOC_ID, GENO_KEY, DOC_STATUS, OBSOLETE_STATUS) VALUES (100, 1, 0, 0)",
                "INSERT INTO DOC_INFO (IDOC_ID, GENO_KEY, DOC_STATUS, OBSOLETE_STATUS) VALUES (101, 2, 0, 0)",
                "INSERT INTO SEC_OBJECT_USER (OBJECT_ID, OBJECT_TYPE, LOGIN_NAME, CAN_DELETE) VALUES (100, 15, 'anna', 1)",
                "INSERT INTO SEC_OBJECT_USER (OBJECT_ID, OBJECT_TYPE, LOGIN_NAME, CAN_DELETE) VALUES (101, 15, 'anna', 0)",
                "INSERT INTO SEC_GENEALOGY_USER (GENO_KEY, LOGIN_NAME, OBJECT_TYPE, CAN_DELETE, CAN_ADD) VALUES (1, 'bob', 15, 1, 1)",
                "INSERT INTO SEC_GENEALOGY_USER (GENO_KEY, LOGIN_NAME, OBJECT_TYPE, CAN_DELETE, CAN_ADD) VALUES (2, 'bob', 15, 0, 0)",
                "INSERT INTO SEC_MODULE_USER (LOGIN_NAME, FUNC_ID, MODULE_ID, CAN_ADD) VALUES ('anna', 1, -1, 1)",
                "INSERT INTO SEC_MODULE_USER (LOGIN_NAME, FUNC_ID, MODULE_ID, CAN_ADD) VALUES ('bob', 1, -1, 0)");
        }

        [Fact]
        public void SM_CheckSecurity_DocumentObjectRightsDecidePerRow()
        {
            CreateDocuments();
            CSecurity loSecurity = new CSecurity();
            DataSet ldsObjects = Objects(100, 101);

            // Document 101 is refused, so the whole call returns false, while row 100 still gets
            // 1; each row keeps its own result.
            Assert.False(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Documents, ref ldsObjects, "anna", CSecurity.SecurityAccess.Delete));
            Assert.Equal(1, Permission(ldsObjects, 100));
            Assert.Equal(0, Permission(ldsObjects, 101));
            // A refused row carries a message built from the access and the object kind.
            Assert.Equal("You do not have Delete permission in Document.", ldsObjects.Tables[0].Rows.Find(101)["SEC_MESSAGE"]);

            List<string> llError = new List<string>();
            // The single-id overload gives the same answers and appends each refusal to the shared
            // list, so the list grows across the calls below.
            Assert.True(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Documents, 100, "anna", CSecurity.SecurityAccess.Delete, ref llError));
            Assert.False(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Documents, 101, "anna", CSecurity.SecurityAccess.Delete, ref llError));
            Assert.Equal(new[] { "You do not have Delete permission in Document." }, llError);
            // A login with no object rows and no genealogy rows falls through to the genealogy
            // check, whose message names the level. It is the list's second entry because the
            // earlier refusal is still there.
            Assert.False(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Documents, 100, "carl", CSecurity.SecurityAccess.Delete, ref llError));
            Assert.StartsWith("You do not have Delete permission in this genealogy:", llError[1]);
        }
    
        [Fact]
        public void SM_CheckSecurity_WithoutObjectRightsTheGenealogyOrTheModuleDecides()
        {
            CreateDocuments();
            // Order 8 has a NULL GENO_KEY, so the project checks below cover a project with no
            // level as well as one with level 0.
            new WrenchSrvShared.CDBManager().ExecuteSQL(new[] {
                "INSERT INTO ORDER_MASTER (ORDER_ID, ORDER_NO, PROJECT_ENQUIRY, GENO_KEY) VALUES (7, 'P7', 0, 0)",
                "INSERT INTO ORDER_MASTER (ORDER_ID, ORDER_NO, PROJECT_ENQUIRY, GENO_KEY) VALUES (8, 'P8', 0, NULL)" });
            CSecurity loSecurity = new CSecurity();
            DataSet ldsObjects = Objects(100, 101);

            // The second login has no object rows, so the genealogy rows decide: level 1 grants
            // delete for document 100, and level 2 does not for document 101.
            Assert.False(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Documents, ref ldsObjects, "bob", CSecurity.SecurityAccess.Delete));
            Assert.Equal(new[] { 1, 0 }, new[] { Permission(ldsObjects, 100), Permission(ldsObjects, 101) });

            DataSet ldsProjects = Objects(7, 8);
            // Module rights settle projects here: the first login's FUNC_ID 1 row sets CAN_ADD 1,
            // and Create is granted on both projects.
            Assert.True(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Project, ref ldsProjects, "anna", CSecurity.SecurityAccess.Create));
            ldsProjects = Objects(7);
            // The second login's FUNC_ID 1 row has CAN_ADD 0, so Create is refused, and the
            // message names the module instead of a genealogy.
            Assert.False(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Project, ref ldsProjects, "bob", CSecurity.SecurityAccess.Create));
            Assert.Equal("You do not have Create permission in Project/Enquiry Management.", ldsProjects.Tables[0].Rows[0]["SEC_MESSAGE"]);

            // On a secured genealogy with a running workflow, View is left to the run's stage
            // resources: a user who is none of them is refused with their message.
            new WrenchSrvShared.CDBManager().ExecuteSQL(new[] {
                "INSERT INTO DP_LEVEL_DOC (GENO_KEY, SEC_GENO_WF_RES) VALUES (1, 1)",
                "INSERT INTO DP_LEVEL_DOC (GENO_KEY) VALUES (2)",
                "INSERT INTO WF_RUN (RUN_ID, STATUS, OBJECT_ID, OBJECT_TYPE, GUIDED_UNGUIDED, WF_TEAM_ID) VALUES (7, 0, 100, 'DOC', 1, 3)",
                "INSERT INTO WF_RUN_ROUTING_HISTORY (RUN_ID, SENT_TO, SENT_TO_STAGE_ID, STATUS, GUIDED_UNGUIDED) VALUES (7, 'carl', 1, 0, 1)" });
            // Level 2 has no SEC_GENO_WF_RES flag and no rights for the third login, so its
            // refusal uses the ordinary genealogy message. Being in the routing history alone does
            // not let the login through on level 1.
            List<string> llError = new List<string>();
            Assert.False(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Documents, 100, "carl", CSecurity.SecurityAccess.View, ref llError));
            Assert.False(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Documents, 101, "carl", CSecurity.SecurityAccess.View, ref llError));
            Assert.Equal(new[] { "You do not have the security permission to View in the genealogy level", "You do not have View permission in this genealogy:ROOT-A." }, llError);
            // Adding the login to the stage resource list turns the level 1 refusal into a grant,
            // though the login still has no object, genealogy or module row.
            new WrenchSrvShared.CDBManager().ExecuteSQL("INSERT INTO WF_RUN_STAGE_RES_LIST (RUN_ID, LOGIN_NAME) VALUES (7, 'carl')");
            Assert.True(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Documents, 100, "carl", CSecurity.SecurityAccess.View, ref llError));
        }

        [Fact]
        public void SM_CheckGenealogySecurity_GrantsPerGenoKey()
        {
            CreateDocuments();
            CSecurity loSecurity = new CSecurity();
            // SM_CheckGenealogySecurity reads level keys from a GENO_KEY column rather than from
            // OBJECT_ID.
            DataTable ldtKeys = new DataTable();
            ldtKeys.Columns.Add("GENO_KEY", typeof(int));
            ldtKeys.Rows.Add(1);
            ldtKeys.Rows.Add(2);
            DataSet ldsKeys = new DataSet();
            ldsKeys.Tables.Add(ldtKeys);

            // The second login's genealogy rows settle Create: level 1 has CAN_ADD 1 and level 2
            // has CAN_ADD 0, so the one refused row makes the call false.
            Assert.False(loSecurity.SM_CheckGenealogySecurity(CSecurity.SecurityObjectType.Documents, ref ldsKeys, "bob", CSecurity.SecurityAccess.Create));
            Assert.Equal(new[] { 1, 0 }, new[] { (int)ldtKeys.Rows.Find(1)["OBJECT_PERMISSION"], (int)ldtKeys.Rows.Find(2)["OBJECT_PERMISSION"] });

            List<string> llError = new List<string>();
            Assert.True(loSecurity.SM_CheckGenealogySecurity(CSecurity.SecurityObjectType.Documents, 1, "bob", CSecurity.SecurityAccess.Create, ref llError));
            Assert.False(loSecurity.SM_CheckGenealogySecurity(CSecurity.SecurityObjectType.Documents, 2, "bob", CSecurity.SecurityAccess.Create, ref llError));
            // A key of 0 is refused with the bounds message, which is appended as the newest list
            // entry.
            Assert.False(loSecurity.SM_CheckGenealogySecurity(CSecurity.SecurityObjectType.Documents, 0, "bob", CSecurity.SecurityAccess.Create, ref llError));
            Assert.Equal("Object Id can not less than 0", llError[llError.Count - 1]);
        }
    
        /// <summary>
        /// Reuses Objects and renames its column to GENO_KEY, giving the input that the DataSet
        /// overload of SM_CheckGenealogySecurity takes.
        /// </summary>
        private static DataSet Levels(params int[] iaGenoKeys)
        {
            DataSet ldsLevels = Objects(iaGenoKeys);
            ldsLevels.Tables[0].Columns["OBJECT_ID"].ColumnName = "GENO_KEY";
            return ldsLevels;
        }

        [Fact]
        public void SM_CheckSecurity_EachRowOfSeveralComesOutAsWhenCheckedAlone()
        {
            // Documents 502 and 503 sit on level 5, while 501 and 504 have no DOC_INFO row, and
            // levels 31, 32 and 33 form a chain. The first login is in group 10 and the second in
            // group 20. Object rows, FUNC_ID 15 module rows and OBJECT_TYPE 14 genealogy rows are
            // set so that user rights and group rights pull against each other; the checks below
            // sort this out row by row.
            TestDatabase.Create(
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, GENEALOGY_STRING) VALUES (5, -1, 0, 'D', 0, 'DOCS')",
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, GENEALOGY_STRING) VALUES (31, -1, 0, 'A', 0, 'BOM-A')",
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, GENEALOGY_STRING) VALUES (32, 31, 1, 'B', 0, 'BOM-B')",
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, GENEALOGY_STRING) VALUES (33, 32, 2, 'C', 0, 'BOM-C')",
                "INSERT INTO DOC_INFO (IDOC_ID, GENO_KEY) VALUES (502, 5)",
                "INSERT INTO DOC_INFO (IDOC_ID, GENO_KEY) VALUES (503, 5)",
                "INSERT INTO ORDER_MASTER (ORDER_ID, ORDER_NO, PROJECT_ENQUIRY, GENO_KEY) VALUES (70, 'P70', 0, 0)",
                "INSERT INTO ORDER_MASTER (ORDER_ID, ORDER_NO, PROJECT_ENQUIRY, GENO_KEY) VALUES (71, 'P71', 0, 0)",
                "INSERT INTO USERS_IN_GROUP (GROUP_CODE, LOGIN_NAME) VALUES (10, 'anna')",
                "INSERT INTO USERS_IN_GROUP (GROUP_CODE, LOGIN_NAME) VALUES (20, 'bob')",
                "INSERT INTO SEC_OBJECT_USER (OBJECT_ID, OBJECT_TYPE, LOGIN_NAME, CAN_DELETE) VALUES (502, 15, 'anna', 0)",
                "INSERT INTO SEC_OBJECT_USER_GRP (OBJECT_ID, OBJECT_TYPE, USER_GROUP_ID, CAN_DELETE) VALUES (503, 15, 20, 1)",
                "INSERT INTO SEC_MODULE_USER (LOGIN_NAME, FUNC_ID, MODULE_ID, CAN_DELETE) VALUES ('anna', 15, -1, 1)",
                "INSERT INTO SEC_MODULE_USER_GRP (USER_GROUP_ID, FUNC_ID, MODULE_ID, CAN_DELETE) VALUES (20, 15, -1, 0)",
                "INSERT INTO SEC_MODULE_USER (LOGIN_NAME, FUNC_ID, MODULE_ID, CAN_COMPLETE) VALUES ('anna', 1, -1, 1)",
                "INSERT INTO SEC_MODULE_USER_GRP (USER_GROUP_ID, FUNC_ID, MODULE_ID, CAN_COMPLETE) VALUES (20, 1, -1, 1)",
                "INSERT INTO SEC_GENEALOGY_USER (GENO_KEY, LOGIN_NAME, OBJECT_TYPE, CAN_APPROVE) VALUES (31, 'anna', 14, 1)",
                "INSERT INTO SEC_GENEALOGY_USER_GRP (GENO_KEY, USER_GROUP_ID, OBJECT_TYPE, CAN_APPROVE) VALUES (33, 10, 14, 1)",
                "INSERT INTO SEC_GENEALOGY_USER_GRP (GENO_KEY, USER_GROUP_ID, OBJECT_TYPE, CAN_APPROVE) VALUES (31, 20, 14, 1)",
                "INSERT INTO SEC_GENEALOGY_USER_GRP (GENO_KEY, USER_GROUP_ID, OBJECT_TYPE, CAN_APPROVE) VALUES (33, 20, 14, 0)");
            CSecurity loSecurity = new CSecurity();
            List<string> llError = new List<string>();

            // The module step leaves a row that the object rights decided as it was.
            DataSet ldsObjects = Objects(502, 504);
            loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Documents, ref ldsObjects, "anna", CSecurity.SecurityAccess.Delete);
            // Document 502 stays refused by its object row even though the first login's FUNC_ID
            // 15 module row grants delete. Document 504 has no object row and takes that module
            // grant.
            Assert.Equal(new[] { 0, 1 }, new[] { Permission(ldsObjects, 502), Permission(ldsObjects, 504) });
            // The single-id overload reaches the same refusal for 502.
            Assert.False(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Documents, 502, "anna", CSecurity.SecurityAccess.Delete, ref llError));
            ldsObjects = Objects(501, 503);
            loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Documents, ref ldsObjects, "bob", CSecurity.SecurityAccess.Delete);
            // For the second login, group 20's object row grants 503 although the group's module
            // row refuses delete. Document 501 has no object row and so gets the module refusal.
            Assert.Equal(new[] { 0, 1 }, new[] { Permission(ldsObjects, 501), Permission(ldsObjects, 503) });

            // One module right, of the user or of a group, goes to every project of the call.
            foreach (string lsLogin in new[] { "anna", "bob" })
            {
                DataSet ldsProjects = Objects(70, 71);
                // The only FUNC_ID 1 module rows set CAN_COMPLETE, one for the first login and one
                // for group 20, and Approve is expected to be granted on both projects for each
                // login.
                Assert.True(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Project, ref ldsProjects, lsLogin, CSecurity.SecurityAccess.Approve));
            }

            // A level that only a group grants is granted beside a level that a user row grants.
            DataSet ldsLevels = Levels(31, 33);
            // The first login's own CAN_APPROVE row grants level 31, and only group 10's row
            // grants level 33, both for OBJECT_TYPE 14; the call returns true.
            Assert.True(loSecurity.SM_CheckGenealogySecurity(CSecurity.SecurityObjectType.ProductStructure, ref ldsLevels, "anna", CSecurity.SecurityAccess.Complete));

            // Each refused level names its own genealogy, and a granted level has no message.
            ldsLevels = Levels(31, 32, 33);
            // Group 20 grants level 31 and refuses level 33, and level 32 has no row for the
            // second login or its group. Level 32 is refused rather than taking the grant of its
            // parent 31.
            Assert.False(loSecurity.SM_CheckGenealogySecurity(CSecurity.SecurityObjectType.ProductStructure, ref ldsLevels, "bob", CSecurity.SecurityAccess.Complete));
            string lsDenied = "You do not have Validate/Complete permission in this genealogy:";
            // A granted row's SEC_MESSAGE is the empty string, not DBNull, so the cast to string
            // succeeds.
            Assert.Equal(new[] { "", lsDenied + "BOM-B.", lsDenied + "BOM-C." }, new[] { 31, 32, 33 }.Select(k => (string)ldsLevels.Tables[0].Rows.Find(k)["SEC_MESSAGE"]));
        }

        [Fact]
        public void SM_CheckLinkedObjectWF_LetsOnlyTheActiveStageUserThrough()
        {
            CreateDocuments();
            // Run 7 on document 100 is open (status 0), and its routing history sends stage 1 to
            // the first login only.
            new WrenchSrvShared.CDBManager().ExecuteSQL(new[] {
                "INSERT INTO WF_RUN (RUN_ID, STATUS, OBJECT_ID, OBJECT_TYPE, GUIDED_UNGUIDED, WF_TEAM_ID) VALUES (7, 0, 100, 'DOC', 1, 3)",
                "INSERT INTO WF_RUN_ROUTING_HISTORY (RUN_ID, SENT_TO, SENT_TO_STAGE_ID, STATUS, GUIDED_UNGUIDED) VALUES (7, 'anna', 1, 0, 1)" });
            CSecurity loSecurity = new CSecurity();
            List<string> llError = new List<string>();

            // The stage user may add to the linked object, while another login is refused with the
            // stage message in the list.
            Assert.True(loSecurity.SM_CheckLinkedObjectWF(CSecurity.SecurityObjectType.Documents, 100, "anna", CSecurity.SecurityAccess.Create, ref llError));
            Assert.False(loSecurity.SM_CheckLinkedObjectWF(CSecurity.SecurityObjectType.Documents, 100, "bob", CSecurity.SecurityAccess.Create, ref llError));
            Assert.Equal(new[] { "You are not a active stage user.You can not add object." }, llError);

            DataSet ldsObjects = Objects(100);
            // The DataSet overload is given the login in upper case and still grants, so the match
            // against SENT_TO is expected to ignore case.
            Assert.True(loSecurity.SM_CheckLinkedObjectWF(CSecurity.SecurityObjectType.Documents, ref ldsObjects, "ANNA", CSecurity.SecurityAccess.Create));
            Assert.Equal(1, Permission(ldsObjects, 100));
        }

        [Fact]
        public void SM_CheckSecurity_ModuleRightsOfSeveralModulesGoToTheirOwnRows()
        {
            // The row ids are module ids here: FUNC_ID 14 has CAN_ADD 1 for module 1 and 0 for
            // module 2.
            TestDatabase.Create(
                "INSERT INTO SEC_MODULE_USER (LOGIN_NAME, FUNC_ID, MODULE_ID, CAN_ADD) VALUES ('anna', 14, 1, 1)",
                "INSERT INTO SEC_MODULE_USER (LOGIN_NAME, FUNC_ID, MODULE_ID, CAN_ADD) VALUES ('anna', 14, 2, 0)");
            DataSet ldsModules = Objects(1, 2);

            // Each row is matched to its own module's rights rather than getting one result for
            // all rows.
            Assert.False(new CSecurity().SM_CheckSecurity(CSecurity.SecurityObjectType.ProductStructure, ref ldsModules, "anna", CSecurity.SecurityAccess.Create));
            Assert.Equal(new[] { 1, 0 }, new[] { Permission(ldsModules, 1), Permission(ldsModules, 2) });
            Assert.Equal("", ldsModules.Tables[0].Rows.Find(1)["SEC_MESSAGE"]);
            // The refusal names the module, and the granted row gets an empty message.
            Assert.Equal("You do not have Create permission in Product Structure.", ldsModules.Tables[0].Rows.Find(2)["SEC_MESSAGE"]);
        }
    
        [Fact]
        public void GenerateSecDataSet_GivesThePropertiesAndTheTemplateRowOfEachResType()
        {
            TestDatabase.Create();
            CSecurity loSecurity = new CSecurity();
            string[] laMsg = new string[1];
            var loExpected = new[] { (1, "USER_GROUP_ID"), (2, "LOGIN_NAME"), (3, "IN_MAIL_ID"), (4, "OBJECT_ID"), (5, "OBJECT_ID") };

            foreach (var (liResType, lsColumn) in loExpected)
            {
                DataSet ldsSecurity = null;
                Assert.True(loSecurity.GenerateSecDataSet(ref ldsSecurity, 15, liResType, ref laMsg));
                // Whatever the res type, SEC_RES_PROPERTY keeps the same ten columns and the
                // template table holds a single row; only the key column of that row changes.
                Assert.Equal(10, ldsSecurity.Tables["SEC_RES_PROPERTY"].Columns.Count);
                Assert.True(ldsSecurity.Tables["SEC_RIGHTS_DEF_PROP"].Columns.Contains(lsColumn));
                Assert.Single(ldsSecurity.Tables["SEC_RIGHTS_DEF_PROP"].Rows);
            }
            DataSet ldsPart = null;
            // With 17 in place of 15, res type 3 yields no IN_MAIL_ID column, so the template also
            // depends on the second argument.
            Assert.True(loSecurity.GenerateSecDataSet(ref ldsPart, 17, 3, ref laMsg));
            Assert.False(ldsPart.Tables["SEC_RIGHTS_DEF_PROP"].Columns.Contains("IN_MAIL_ID"));
        }

        /// <summary>
        /// A security data set as the client fills it: the template of GenerateSecDataSet with one
        /// SEC_RES_PROPERTY row and the template row given the key and rights
        /// </summary>
        private static DataSet Security(int iResType, string sGuName, int iSecType, int iGenoObjectId, int iInheritance, params (string, object)[] vaRights)
        {
            DataSet ldsSecurity = null;
            string[] laMsg = new string[1];
            new CSecurity().GenerateSecDataSet(ref ldsSecurity, 15, iResType, ref laMsg);
            // The row is added by position, so its ten values must follow the column order
            // GenerateSecDataSet gives. Values a test needs set otherwise, such as
            // APPLY_TO_SAME_LGS, are changed by name afterwards.
            ldsSecurity.Tables["SEC_RES_PROPERTY"].Rows.Add(sGuName, 15, iGenoObjectId, iSecType, iResType, 0, 0, 0, iInheritance, "admin");
            // Rights go into the template's single row, so one call describes one resource.
            DataRow ldrRights = ldsSecurity.Tables["SEC_RIGHTS_DEF_PROP"].Rows[0];
            foreach (var (lsColumn, loValue) in vaRights)
            {
                // A right the template lacks is added with the value's own type, which lets a test
                // send a column the database does not have.
                if (!ldrRights.Table.Columns.Contains(lsColumn))
                {
                    ldrRights.Table.Columns.Add(lsColumn, loValue.GetType());
                }
                ldrRights[lsColumn] = loValue;
            }
            return ldsSecurity;
        }

        private static DataTable Read(string sSQL)
        {
            // Returns only the first table of the result.
            return new WrenchSrvShared.CDBManager().GetData(sSQL).Tables[0];
        }

        private static void CreateLevels()
        {
            // Levels 1, 2 and 3 form a chain. Each has a DP_LEVEL_DOC row with its own mail id and
            // CAN_CHANGE_NUM_LOGIC 1, but only level 1 has START_WORKFLOW 1 and an approval code.
            // Document 100 sits on level 2. START_WORKFLOW is listed as a logged field with a
            // display name, and group 10 holds level 1 rights of CAN_ADD 0 and CAN_DELETE 1.
            TestDatabase.Create(
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, GENEALOGY_STRING) VALUES (1, -1, 0, 'R', 0, 'R')",
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, GENEALOGY_STRING) VALUES (2, 1, 1, 'A', 0, 'R-A')",
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, GENEALOGY_STRING) VALUES (3, 2, 2, 'B', 0, 'R-A-B')",
                "INSERT INTO DP_LEVEL_DOC (GENO_KEY, IN_MAIL_ID, START_WORKFLOW, CAN_CHANGE_NUM_LOGIC, IS_MODIFIED) VALUES (1, 'root@example.com', 1, 1, 0)",
                "INSERT INTO DP_LEVEL_DOC (GENO_KEY, IN_MAIL_ID, START_WORKFLOW, CAN_CHANGE_NUM_LOGIC, IS_MODIFIED) VALUES (2, 'a@example.com', 0, 1, 0)",
                "INSERT INTO DP_LEVEL_DOC (GENO_KEY, IN_MAIL_ID, START_WORKFLOW, CAN_CHANGE_NUM_LOGIC, IS_MODIFIED) VALUES (3, 'b@example.com', 0, 1, 0)",
                "INSERT INTO DP_LEVEL_DOC_APPR_MAP (GENO_KEY, APP_STAT_CODE, DESCRIPTION) VALUES (1, 'A1', 'Approved')",
                "INSERT INTO DOC_INFO (IDOC_ID, GENO_KEY) VALUES (100, 2)",
                "INSERT INTO DEF_PROP_LOG_FIELDS (FIELD_NAME, OBJECT_TYPE) VALUES ('START_WORKFLOW', 0)",
                "INSERT INTO DOC_DEFAULTPROPERTIES (FIELDNAME, PROPERTYNAME) VALUES ('START_WORKFLOW', 'Start Workflow')",
                "INSERT INTO SEC_GENEALOGY_USER_GRP (GENO_KEY, USER_GROUP_ID, OBJECT_TYPE, CAN_ADD, CAN_DELETE, IS_MODIFIED) VALUES (1, 10, 15, 0, 1, 0)");
        }

        [Fact]
        public void SaveSecurity_WritesGroupRightsOnALevelByInheritance()
        {
            CreateLevels();
            CSecurity loSecurity = new CSecurity();
            string[] laMsg = new string[1];

            // The arguments read res type 1, group 20, sec type 1, level 1 and inheritance 0, so
            // only level 1 is written. CAN_EDIT is not sent and is stored as 2.
            Assert.True(loSecurity.SaveSecurity(Security(1, "20", 1, 1, 0, ("USER_GROUP_ID", 20), ("OBJECT_TYPE", 15), ("CAN_ADD", 1), ("CAN_DELETE", 0)), null, null, ref laMsg));
            Assert.Equal(new object[] { 1, 0, 2 }, Read("SELECT CAN_ADD, CAN_DELETE, CAN_EDIT FROM SEC_GENEALOGY_USER_GRP WHERE GENO_KEY = 1 AND USER_GROUP_ID = 20").Rows[0].ItemArray);

            // Inheritance 1 on level 2 with no rights sent writes group 10's level 1 values there,
            // 0 for CAN_ADD and 1 for CAN_DELETE.
            Assert.True(loSecurity.SaveSecurity(Security(1, "10", 1, 2, 1, ("USER_GROUP_ID", 10), ("OBJECT_TYPE", 15)), null, null, ref laMsg));
            Assert.Equal(new object[] { 0, 1 }, Read("SELECT CAN_ADD, CAN_DELETE FROM SEC_GENEALOGY_USER_GRP WHERE GENO_KEY = 2 AND USER_GROUP_ID = 10").Rows[0].ItemArray);

            // Inheritance 2 on level 1 spreads the grant to that level and to both levels below
            // it, 2 and 3.
            Assert.True(loSecurity.SaveSecurity(Security(1, "30", 1, 1, 2, ("USER_GROUP_ID", 30), ("OBJECT_TYPE", 15), ("CAN_ADD", 1)), null, null, ref laMsg));
            Assert.Equal(new[] { 1, 2, 3 }, Read("SELECT GENO_KEY FROM SEC_GENEALOGY_USER_GRP WHERE USER_GROUP_ID = 30 AND CAN_ADD = 1 ORDER BY GENO_KEY").Rows.Cast<DataRow>().Select(r => (int)r[0]));
        }

        [Fact]
        public void SaveSecurity_WritesUserRightsOnALevelAndOnADocument()
        {
            CreateLevels();
            CSecurity loSecurity = new CSecurity();
            string[] laMsg = new string[1];

            // Res type 2 writes the login's rights on level 2 into SEC_GENEALOGY_USER.
            Assert.True(loSecurity.SaveSecurity(null, Security(2, "anna", 1, 2, 0, ("LOGIN_NAME", "anna"), ("OBJECT_TYPE", 15), ("CAN_ADD", 1)), null, ref laMsg));
            Assert.Equal(1, Read("SELECT CAN_ADD FROM SEC_GENEALOGY_USER WHERE GENO_KEY = 2 AND LOGIN_NAME = 'anna'").Rows[0][0]);

            // Res type 4 with sec type 2 targets document 100 instead of a level and writes
            // SEC_OBJECT_USER under OBJECT_TYPE 15. CAN_ADD is not sent and is stored as 2.
            Assert.True(loSecurity.SaveSecurity(null, Security(4, "anna", 2, 100, 0, ("LOGIN_NAME", "anna"), ("CAN_DELETE", 1), ("CAN_EDIT", 0)), null, ref laMsg));
            Assert.Equal(new object[] { 1, 0, 2 }, Read("SELECT CAN_DELETE, CAN_EDIT, CAN_ADD FROM SEC_OBJECT_USER WHERE OBJECT_ID = 100 AND OBJECT_TYPE = 15 AND LOGIN_NAME = 'anna'").Rows[0].ItemArray);
        }

        [Fact]
        public void SaveSecurity_CopiesDocumentLevelPropertiesAndLogsInheritance()
        {
            CreateLevels();
            CSecurity loSecurity = new CSecurity();
            string[] laMsg = new string[1];

            // Res type 3 saves level properties. Inheritance 2 from level 1 copies the mail id to
            // levels 1 to 3 and copies level 1's approval code A1 onto levels 2 and 3.
            DataSet ldsDefaults = Security(3, "1", 1, 1, 2, ("GENO_KEY", 1), ("IN_MAIL_ID", "docs@example.com"), ("START_WORKFLOW", 1), ("CAN_CHANGE_NUM_LOGIC", 1));
            Assert.True(loSecurity.SaveSecurity(null, null, ldsDefaults, ref laMsg));
            Assert.Equal(new[] { "docs@example.com", "docs@example.com", "docs@example.com" },
                Read("SELECT IN_MAIL_ID FROM DP_LEVEL_DOC WHERE GENO_KEY > 0 ORDER BY GENO_KEY").Rows.Cast<DataRow>().Select(r => (string)r[0]));
            Assert.Equal(new[] { 1, 2, 3 }, Read("SELECT GENO_KEY FROM DP_LEVEL_DOC_APPR_MAP WHERE APP_STAT_CODE = 'A1' ORDER BY GENO_KEY").Rows.Cast<DataRow>().Select(r => (int)r[0]));

            // The log is emptied and level 3's START_WORKFLOW is turned off, so a save that turns
            // it back on must write exactly one log row.
            new WrenchSrvShared.CDBManager().ExecuteSQL(new[] { "DELETE FROM OPERATION_LOG", "UPDATE DP_LEVEL_DOC SET START_WORKFLOW = 0 WHERE GENO_KEY = 3" });
            // Inheritance 1 on level 3, with no values sent, brings START_WORKFLOW back to 1.
            Assert.True(loSecurity.SaveSecurity(null, null, Security(3, "3", 1, 3, 1, ("GENO_KEY", 3)), ref laMsg));
            Assert.Equal(1, Read("SELECT START_WORKFLOW FROM DP_LEVEL_DOC WHERE GENO_KEY = 3").Rows[0][0]);
            DataTable ldtLog = Read("SELECT GENO_KEY, DESCRIPTION FROM OPERATION_LOG");
            Assert.Single(ldtLog.Rows);
            Assert.Equal(3, ldtLog.Rows[0]["GENO_KEY"]);
            // The log text uses the display name from DOC_DEFAULTPROPERTIES, and the row carries
            // the level that changed.
            Assert.Contains("'Start Workflow' enabled", (string)ldtLog.Rows[0]["DESCRIPTION"]);

            // A source level without a numbering-change flag gives its same-level keys 0.
            new WrenchSrvShared.CDBManager().ExecuteSQL("UPDATE DP_LEVEL_DOC SET CAN_CHANGE_NUM_LOGIC = NULL WHERE GENO_KEY = 2");
            DataSet ldsSameLevel = Security(3, "2", 1, 2, 0, ("GENO_KEY", 2), ("IN_MAIL_ID", "same@example.com"));
            // APPLY_TO_SAME_LGS is switched on in the property row the helper added.
            ldsSameLevel.Tables["SEC_RES_PROPERTY"].Rows[0]["APPLY_TO_SAME_LGS"] = 1;
            Assert.True(loSecurity.SaveSecurity(null, null, ldsSameLevel, ref laMsg));
            Assert.Equal(new object[] { "same@example.com", 0 }, Read("SELECT IN_MAIL_ID, CAN_CHANGE_NUM_LOGIC FROM DP_LEVEL_DOC WHERE GENO_KEY = 2").Rows[0].ItemArray);
        }

        [Fact]
        public void SaveSecurity_AFailingBatchReturnsItsError()
        {
            CreateLevels();
            string[] laMsg = new string[1];

            // CAN_FLY is not a column of SEC_GENEALOGY_USER_GRP, so the save returns false with
            // text naming that column in laMsg[0].
            Assert.False(new CSecurity().SaveSecurity(Security(1, "20", 1, 1, 0, ("USER_GROUP_ID", 20), ("OBJECT_TYPE", 15), ("CAN_FLY", 1)), null, null, ref laMsg));
            Assert.Contains("CAN_FLY", laMsg[0]);
            // The failing save leaves no group 20 row at all.
            Assert.Empty(Read("SELECT * FROM SEC_GENEALOGY_USER_GRP WHERE USER_GROUP_ID = 20").Rows);
        }
    
        [Fact]
        public void SaveSecurity_EveryGroupGetsObjectRightsOnAllDocumentsOfTheLevel()
        {
            CreateLevels();
            // Level 2 now holds two documents, 100 and 101.
            new WrenchSrvShared.CDBManager().ExecuteSQL("INSERT INTO DOC_INFO (IDOC_ID, GENO_KEY) VALUES (101, 2)");
            DataSet ldsGroups = Security(5, "10", 2, 100, 0, ("USER_GROUP_ID", 10), ("CAN_VIEW", 1));
            // APPLY_TO_ALL_CGO is set on the first property row, and the rights are expected to
            // cover every document of the level.
            ldsGroups.Tables["SEC_RES_PROPERTY"].Rows[0]["APPLY_TO_ALL_CGO"] = 1;
            // A second group, 20, is added as both a second property row and a second rights row,
            // with CAN_VIEW 0.
            ldsGroups.Tables["SEC_RES_PROPERTY"].Rows.Add("20", 15, 100, 2, 5, 0, 1, 0, 0, "admin");
            DataRow ldrSecond = ldsGroups.Tables["SEC_RIGHTS_DEF_PROP"].Rows.Add();
            ldrSecond["USER_GROUP_ID"] = 20;
            ldrSecond["CAN_VIEW"] = 0;
            string[] laMsg = new string[1];

            Assert.True(new CSecurity().SaveSecurity(ldsGroups, null, null, ref laMsg));
            // Each of the two documents gets one row per group with that group's CAN_VIEW, four
            // rows in all.
            Assert.Equal(new[] { "100/10/1", "100/20/0", "101/10/1", "101/20/0" },
                Read("SELECT OBJECT_ID, USER_GROUP_ID, CAN_VIEW FROM SEC_OBJECT_USER_GRP WHERE OBJECT_ID > 0 AND OBJECT_TYPE = 15 ORDER BY OBJECT_ID, USER_GROUP_ID")
                    .Rows.Cast<DataRow>().Select(r => r[0] + "/" + r[1] + "/" + r[2]));
        }
    }
}
