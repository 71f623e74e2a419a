using System;
using System.IO;
using WrenchSrvShared;
using Xunit;

// The tests share one database file, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WrenchBizLogic.Tests
{
    /// <summary>
    /// Makes a fresh database from db/schema.sql through CDBManager and puts in the test's rows
    /// </summary>
    internal static class TestDatabase
    {
        public static void Create(params string[] saRows)
        {
            File.Delete(Path.Combine(AppContext.BaseDirectory, "wrench_tests.db"));
            CDBManager loDBM = new CDBManager();
            loDBM.ExecuteSQL(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            loDBM.ExecuteSQL(saRows);
        }
    }
}
