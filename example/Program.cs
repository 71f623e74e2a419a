/*
 * Main builds a database and reads it back through the business logic. Through CDBManager it
 * removes any example.db from the program folder, creates the tables from schema.sql and fills
 * them. It then hands a new CBaton to CFrameWork and asks for the server list and for the
 * genealogy below Geno Key 1, each result returned through a ref DataSet. The one llError list
 * goes to both calls and is printed only at the end, so any message from GetServerList appears
 * after both listings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using WrenchBizLogic;
using WrenchSrvShared;

namespace WrenchExample
{
    /// <summary>
    /// Makes a stand-in database from db/schema.sql, puts in two servers and a small genealogy,
    /// and prints what GetServerList and GetGeneologyList return
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // File.Delete does not throw when the file is missing, so a first run needs no earlier
            // example.db.
            File.Delete(Path.Combine(AppContext.BaseDirectory, "example.db"));
            CDBManager loDBM = new CDBManager();
            // The whole script is one command text, which CDBManager runs in a single transaction,
            // so a failing statement leaves none of the schema behind.
            loDBM.ExecuteSQL(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            // Keys 2 and 3 name key 1 as PARENT_GENO_KEY, while key 1 has -1 and LEVEL_NUMBER 0;
            // all eight rows commit together or not at all.
            loDBM.ExecuteSQL(new[] {
                "INSERT INTO SERVER_MST (SERVER_ID, SERVER_DESC, SERVER_URL, SERVER_VAULT_PATH, DISABLED, CLIENT_LIC_NO) VALUES (1, 'Head office', 'http://head', '/srv/vault', 0, 5)",
                "INSERT INTO SERVER_MST (SERVER_ID, SERVER_DESC, SERVER_URL, SERVER_VAULT_PATH, DISABLED, CLIENT_LIC_NO) VALUES (2, 'Site office', 'http://site', '/srv/site', 0, 2)",
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, LEVEL_DESCRIPTION, LVL_CODE_DISP_STRING) VALUES (1, -1, 0, 'PLT', 3, 'Plant', 'PLT')",
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, LEVEL_DESCRIPTION, LVL_CODE_DISP_STRING) VALUES (2, 1, 1, 'MEC', 3, 'Mechanical', 'PLT-MEC')",
                "INSERT INTO GENEALOGY (GENO_KEY, PARENT_GENO_KEY, LEVEL_NUMBER, LEVEL_CODE, OBJECT, LEVEL_DESCRIPTION, LVL_CODE_DISP_STRING) VALUES (3, 1, 1, 'ELE', 3, 'Electrical', 'PLT-ELE')",
                "INSERT INTO DP_LEVEL_DOC (GENO_KEY, SHEET_SIZE_ID, GENO_CORRES) VALUES (1, 1, 0)",
                "INSERT INTO DP_LEVEL_DOC (GENO_KEY, SHEET_SIZE_ID, GENO_CORRES) VALUES (2, 1, 0)",
                "INSERT INTO DP_LEVEL_DOC (GENO_KEY, SHEET_SIZE_ID, GENO_CORRES) VALUES (3, 2, 0)" });

            CBaton loBaton = new CBaton();
            CFrameWork loFrameWork = new CFrameWork(ref loBaton);
            List<string> llError = new List<string>();
            DataSet ldsServers = null;
            DataSet ldsGenealogy = null;

            loFrameWork.GetServerList(ref ldsServers, ref llError);
            Console.WriteLine("Servers:");
            foreach (DataRow ldrServer in ldsServers.Tables[0].Rows)
            {
                Console.WriteLine("  " + ldrServer["SERVER_ID"] + "  " + ldrServer["SERVER_DESC"] + "  " + ldrServer["SERVER_URL"]);
            }

            // GENO_KEY casts to 2, so the value 1 is taken as a Geno Key rather than a Geno
            // Object.
            loFrameWork.GetGeneologyList((int)CEnum.GenoSpecifier.GENO_KEY, 1, ref ldsGenealogy, ref llError);
            Console.WriteLine("Genealogy under key 1:");
            // An empty filter sorted on GENO_KEY gives every row in key order, whatever order the
            // look-up returned them in.
            foreach (DataRow ldrLevel in ldsGenealogy.Tables[0].Select("", "GENO_KEY"))
            {
                Console.WriteLine("  " + ldrLevel["GENO_KEY"] + "  " + ldrLevel["LVL_CODE_DISP_STRING"] + "  " + ldrLevel["LEVEL_DESCRIPTION"]);
            }
            foreach (string lsMessage in llError)
            {
                Console.WriteLine("Error: " + lsMessage);
            }
        }
    }
}
