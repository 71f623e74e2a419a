using System;
using System.Data;
using System.Data.Common;

namespace WrenchSrvShared
{
    /// <summary>
    /// Provider-neutral database access: the provider factory and connection string come from
    /// the [DATABASE] section of Config.ini
    /// </summary>
    public class CDBManager
    {
        #region private variables
        private DbConnection oConnection = null;
        #endregion

        #region Public
        /// <summary>
        /// Runs a batch and returns one table per result set, in order
        /// </summary>
        /// <param name="sSQL">SQL batch</param>
        public DataSet GetData(string sSQL)
        {
            return GetData(new string[] { sSQL });
        }

        /// <summary>
        /// Runs each non-empty statement and returns their result sets as tables, in order
        /// </summary>
        /// <param name="saSQL">SQL statements</param>
        public DataSet GetData(string[] saSQL)
        {
            DataSet ldsData = new DataSet();
            try
            {
                oConnection = OpenConnection();
                foreach (string lsSQL in saSQL)
                {
                    if (string.IsNullOrEmpty(lsSQL))
                    {
                        continue;
                    }
                    using (DbCommand loCommand = oConnection.CreateCommand())
                    {
                        loCommand.CommandText = lsSQL;
                        using (DbDataReader loReader = loCommand.ExecuteReader())
                        {
                            do
                            {
                                if (loReader.FieldCount > 0)
                                {
                                    ldsData.Tables.Add(ReadTable(loReader, "Table" + (ldsData.Tables.Count == 0 ? string.Empty : ldsData.Tables.Count.ToString())));
                                }
                            } while (loReader.NextResult());
                        }
                    }
                }
            }
            finally
            {
                CloseDatabase();
            }
            return ldsData;
        }

        /// <summary>
        /// Runs a statement
        /// </summary>
        /// <param name="sSQL">SQL statement</param>
        /// <returns>1</returns>
        public int ExecuteSQL(string sSQL)
        {
            return ExecuteSQL(new string[] { sSQL });
        }

        /// <summary>
        /// Runs the non-empty statements in one transaction; none stays when one fails
        /// </summary>
        /// <param name="saSQL">SQL statements</param>
        /// <returns>1</returns>
        public int ExecuteSQL(string[] saSQL)
        {
            try
            {
                oConnection = OpenConnection();
                using (DbTransaction loTransaction = oConnection.BeginTransaction())
                {
                    foreach (string lsSQL in saSQL)
                    {
                        if (string.IsNullOrEmpty(lsSQL))
                        {
                            continue;
                        }
                        using (DbCommand loCommand = oConnection.CreateCommand())
                        {
                            loCommand.Transaction = loTransaction;
                            loCommand.CommandText = lsSQL;
                            loCommand.ExecuteNonQuery();
                        }
                    }
                    loTransaction.Commit();
                }
            }
            finally
            {
                CloseDatabase();
            }
            return 1;
        }

        /// <summary>
        /// Runs the statements in one transaction and reports the outcome instead of throwing
        /// </summary>
        /// <param name="saSQL">SQL statements</param>
        /// <param name="rsaStringSQL">Not read</param>
        /// <param name="rsErr">Receives the error text on failure</param>
        /// <returns>1 when all ran, -1 on failure</returns>
        public int ExecuteSQLDirectly(string[] saSQL, ref string[] rsaStringSQL, ref string rsErr)
        {
            try
            {
                return ExecuteSQL(saSQL);
            }
            catch (Exception ex)
            {
                rsErr = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Closes the connection that is open, if any
        /// </summary>
        public void CloseDatabase()
        {
            if (oConnection != null)
            {
                oConnection.Dispose();
                oConnection = null;
            }
        }
        #endregion

        #region Internal
        /// <summary>
        /// Opens a new connection with the provider and connection string of Config.ini
        /// </summary>
        internal DbConnection OpenConnection()
        {
            CConfig loConfig = new CConfig();
            string lsFactory = loConfig.ReadData("DATABASE", "Provider Factory");
            Type loType = Type.GetType(lsFactory, true);
            DbProviderFactory loFactory = (DbProviderFactory)loType.GetField("Instance").GetValue(null);
            DbConnection loConnection = loFactory.CreateConnection();
            loConnection.ConnectionString = loConfig.ReadData("DATABASE", "Connection String");
            loConnection.Open();
            return loConnection;
        }
        #endregion

        #region Private
        /// <summary>
        /// Reads the current result set of a reader into a table, with the column types that it gives
        /// </summary>
        private static DataTable ReadTable(DbDataReader voReader, string sTableName)
        {
            DataTable ldtTable = new DataTable(sTableName);
            string lsName;
            object[] loaValues = new object[voReader.FieldCount];
            for (int liColumn = 0; liColumn < voReader.FieldCount; liColumn++)
            {
                lsName = voReader.GetName(liColumn);
                if (string.IsNullOrEmpty(lsName))
                {
                    lsName = "Column" + (liColumn + 1);
                }
                for (int liSuffix = 1; ldtTable.Columns.Contains(lsName); liSuffix++)
                {
                    lsName = voReader.GetName(liColumn) + liSuffix;
                }
                ldtTable.Columns.Add(lsName, voReader.GetFieldType(liColumn));
            }
            while (voReader.Read())
            {
                voReader.GetValues(loaValues);
                ldtTable.Rows.Add(loaValues);
            }
            ldtTable.AcceptChanges();
            return ldtTable;
        }
        #endregion
    }
}
