using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace WrenchBizLogic.Tests
{
    public class CSecurityTests
    {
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

        private static int Permission(DataSet vdsObjects, int iObjectId)
        {
            return (int)vdsObjects.Tables[0].Rows.Find(iObjectId)["OBJECT_PERMISSION"];
        }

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

            loSecurity.ValidatePermission("anna", 1, "CAN_ADD");
            loSecurity.ValidatePermission("bob", 1, "CAN_ADD");
            Assert.Equal("Unable to Add Document.User Does not have Release permission in the Genealogy.",
                Assert.Throws<ApplicationException>(() => loSecurity.ValidatePermission("anna", 1, "CAN_RELEASE")).Message);
            Assert.Throws<ApplicationException>(() => loSecurity.ValidatePermission("bob", 1, "CAN_RELEASE"));
            Assert.Equal("Unexpected Error :Security Setting for the User is Missing",
                Assert.Throws<ApplicationException>(() => loSecurity.ValidatePermission("carl", 1, "CAN_ADD")).Message);
            Assert.Equal("Invalid Permission Type",
                Assert.Throws<ArgumentException>(() => loSecurity.ValidatePermission("anna", 1, "CAN_ADD FROM X--")).Message);
        }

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

            Assert.False(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Documents, ref ldsObjects, "anna", CSecurity.SecurityAccess.Delete));
            Assert.Equal(1, Permission(ldsObjects, 100));
            Assert.Equal(0, Permission(ldsObjects, 101));
            Assert.Equal("You do not have Delete permission in Document.", ldsObjects.Tables[0].Rows.Find(101)["SEC_MESSAGE"]);

            List<string> llError = new List<string>();
            Assert.True(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Documents, 100, "anna", CSecurity.SecurityAccess.Delete, ref llError));
            Assert.False(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Documents, 101, "anna", CSecurity.SecurityAccess.Delete, ref llError));
            Assert.Equal(new[] { "You do not have Delete permission in Document." }, llError);
        }
    
        [Fact]
        public void SM_CheckSecurity_WithoutObjectRightsTheGenealogyOrTheModuleDecides()
        {
            CreateDocuments();
            new WrenchSrvShared.CDBManager().ExecuteSQL("INSERT INTO ORDER_MASTER (ORDER_ID, ORDER_NO, PROJECT_ENQUIRY, GENO_KEY) VALUES (7, 'P7', 0, 0)");
            CSecurity loSecurity = new CSecurity();
            DataSet ldsObjects = Objects(100, 101);

            Assert.False(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Documents, ref ldsObjects, "bob", CSecurity.SecurityAccess.Delete));
            Assert.Equal(new[] { 1, 0 }, new[] { Permission(ldsObjects, 100), Permission(ldsObjects, 101) });

            DataSet ldsProjects = Objects(7);
            Assert.True(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Project, ref ldsProjects, "anna", CSecurity.SecurityAccess.Create));
            ldsProjects = Objects(7);
            Assert.False(loSecurity.SM_CheckSecurity(CSecurity.SecurityObjectType.Project, ref ldsProjects, "bob", CSecurity.SecurityAccess.Create));
            Assert.Equal("You do not have Create permission in Project/Enquiry Management.", ldsProjects.Tables[0].Rows[0]["SEC_MESSAGE"]);
        }

        [Fact]
        public void SM_CheckGenealogySecurity_GrantsPerGenoKey()
        {
            CreateDocuments();
            CSecurity loSecurity = new CSecurity();
            DataTable ldtKeys = new DataTable();
            ldtKeys.Columns.Add("GENO_KEY", typeof(int));
            ldtKeys.Rows.Add(1);
            ldtKeys.Rows.Add(2);
            DataSet ldsKeys = new DataSet();
            ldsKeys.Tables.Add(ldtKeys);

            Assert.False(loSecurity.SM_CheckGenealogySecurity(CSecurity.SecurityObjectType.Documents, ref ldsKeys, "bob", CSecurity.SecurityAccess.Create));
            Assert.Equal(new[] { 1, 0 }, new[] { (int)ldtKeys.Rows.Find(1)["OBJECT_PERMISSION"], (int)ldtKeys.Rows.Find(2)["OBJECT_PERMISSION"] });

            List<string> llError = new List<string>();
            Assert.True(loSecurity.SM_CheckGenealogySecurity(CSecurity.SecurityObjectType.Documents, 1, "bob", CSecurity.SecurityAccess.Create, ref llError));
            Assert.False(loSecurity.SM_CheckGenealogySecurity(CSecurity.SecurityObjectType.Documents, 2, "bob", CSecurity.SecurityAccess.Create, ref llError));
            Assert.False(loSecurity.SM_CheckGenealogySecurity(CSecurity.SecurityObjectType.Documents, 0, "bob", CSecurity.SecurityAccess.Create, ref llError));
            Assert.Equal("Object Id can not less than 0", llError[llError.Count - 1]);
        }
    
        [Fact]
        public void SM_CheckLinkedObjectWF_LetsOnlyTheActiveStageUserThrough()
        {
            CreateDocuments();
            new WrenchSrvShared.CDBManager().ExecuteSQL(new[] {
                "INSERT INTO WF_RUN (RUN_ID, STATUS, OBJECT_ID, OBJECT_TYPE, GUIDED_UNGUIDED, WF_TEAM_ID) VALUES (7, 0, 100, 'DOC', 1, 3)",
                "INSERT INTO WF_RUN_ROUTING_HISTORY (RUN_ID, SENT_TO, SENT_TO_STAGE_ID, STATUS, GUIDED_UNGUIDED) VALUES (7, 'anna', 1, 0, 1)" });
            CSecurity loSecurity = new CSecurity();
            List<string> llError = new List<string>();

            Assert.True(loSecurity.SM_CheckLinkedObjectWF(CSecurity.SecurityObjectType.Documents, 100, "anna", CSecurity.SecurityAccess.Create, ref llError));
            Assert.False(loSecurity.SM_CheckLinkedObjectWF(CSecurity.SecurityObjectType.Documents, 100, "bob", CSecurity.SecurityAccess.Create, ref llError));
            Assert.Equal(new[] { "You are not a active stage user.You can not add object." }, llError);

            DataSet ldsObjects = Objects(100);
            Assert.True(loSecurity.SM_CheckLinkedObjectWF(CSecurity.SecurityObjectType.Documents, ref ldsObjects, "ANNA", CSecurity.SecurityAccess.Create));
            Assert.Equal(1, Permission(ldsObjects, 100));
        }

        [Fact]
        public void SM_CheckSecurity_ModuleRightsOfSeveralModulesGoToTheirOwnRows()
        {
            TestDatabase.Create(
                "INSERT INTO SEC_MODULE_USER (LOGIN_NAME, FUNC_ID, MODULE_ID, CAN_ADD) VALUES ('anna', 14, 1, 1)",
                "INSERT INTO SEC_MODULE_USER (LOGIN_NAME, FUNC_ID, MODULE_ID, CAN_ADD) VALUES ('anna', 14, 2, 0)");
            DataSet ldsModules = Objects(1, 2);

            Assert.False(new CSecurity().SM_CheckSecurity(CSecurity.SecurityObjectType.ProductStructure, ref ldsModules, "anna", CSecurity.SecurityAccess.Create));
            Assert.Equal(new[] { 1, 0 }, new[] { Permission(ldsModules, 1), Permission(ldsModules, 2) });
            Assert.Equal("", ldsModules.Tables[0].Rows.Find(1)["SEC_MESSAGE"]);
            Assert.Equal("You do not have Create permission in Product Structure.", ldsModules.Tables[0].Rows.Find(2)["SEC_MESSAGE"]);
        }
    }
}
