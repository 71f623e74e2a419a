// The stand-in for SQL Server: a connection that holds a SQLite connection and its transaction.
using System;
using System.Data;
using System.IO;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Connection of the stand-in; the connection string is SQLite's
    /// </summary>
    public sealed class StandInConnection : DbConnection
    {
        #region private variables
        private readonly SqliteConnection oSqlite = new SqliteConnection();
        #endregion

        #region Internal
        /// <summary>
        /// The SQLite connection that runs the translated statements
        /// </summary>
        internal SqliteConnection Sqlite
        {
            get { return oSqlite; }
        }

        /// <summary>
        /// The transaction in progress, if any
        /// </summary>
        internal SqliteTransaction oTransaction;
        #endregion

        #region DbConnection
        /// <summary>
        /// SQLite's connection string; a relative Data Source is taken from the program's folder
        /// </summary>
        public override string ConnectionString
        {
            get { return oSqlite.ConnectionString; }
            set
            {
                SqliteConnectionStringBuilder loBuilder = new SqliteConnectionStringBuilder(value);
                if (loBuilder.DataSource.Length > 0 && loBuilder.DataSource != ":memory:" && !Path.IsPathRooted(loBuilder.DataSource))
                {
                    loBuilder.DataSource = Path.Combine(AppContext.BaseDirectory, loBuilder.DataSource);
                }
                oSqlite.ConnectionString = loBuilder.ConnectionString;
            }
        }

        public override string Database
        {
            get { return oSqlite.Database; }
        }

        public override string DataSource
        {
            get { return oSqlite.DataSource; }
        }

        public override string ServerVersion
        {
            get { return oSqlite.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return oSqlite.State; }
        }

        public override void ChangeDatabase(string sDatabaseName)
        {
            oSqlite.ChangeDatabase(sDatabaseName);
        }

        public override void Open()
        {
            oSqlite.Open();
        }

        public override void Close()
        {
            oSqlite.Close();
        }

        /// <summary>
        /// The requested isolation level is dropped and SQLite's default is used, while
        /// SqlConnection begins the transaction at the level asked for.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel eIsolationLevel)
        {
            // Stored on the connection so that every command on it runs inside this transaction
            // even when its Transaction property is not set; SqlCommand instead throws when a
            // command on a connection with a pending transaction lacks it.
            oTransaction = oSqlite.BeginTransaction();
            return new StandInTransaction(this, oTransaction);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand { Connection = this };
        }

        protected override void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                oSqlite.Dispose();
            }
            base.Dispose(bDisposing);
        }
        #endregion
    }

    /// <summary>
    /// Transaction of the stand-in: the SQLite transaction of its connection
    /// </summary>
    public sealed class StandInTransaction : DbTransaction
    {
        #region private variables
        private readonly StandInConnection oConnection;
        private readonly SqliteTransaction oSqliteTransaction;
        #endregion

        internal StandInTransaction(StandInConnection voConnection, SqliteTransaction voTransaction)
        {
            oConnection = voConnection;
            oSqliteTransaction = voTransaction;
        }

        #region DbTransaction
        public override IsolationLevel IsolationLevel
        {
            get { return oSqliteTransaction.IsolationLevel; }
        }

        protected override DbConnection DbConnection
        {
            get { return oConnection; }
        }

        public override void Commit()
        {
            oSqliteTransaction.Commit();
            oConnection.oTransaction = null;
        }

        public override void Rollback()
        {
            oSqliteTransaction.Rollback();
            oConnection.oTransaction = null;
        }

        protected override void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                oSqliteTransaction.Dispose();
                oConnection.oTransaction = null;
            }
            base.Dispose(bDisposing);
        }
        #endregion
    }
}
