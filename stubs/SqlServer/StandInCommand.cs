// The stand-in for SQL Server: a command that runs its T-SQL text through TSqlRunner on SQLite.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Command of the stand-in; its result sets are read in full before the reader is handed back
    /// </summary>
    public sealed class StandInCommand : DbCommand
    {
        #region private variables
        // Holds the parameter collection; it runs nothing itself.
        private readonly SqliteCommand oParameterHolder = new SqliteCommand();
        #endregion

        #region DbCommand
        public override string CommandText { get; set; }
        /// <summary>
        /// Stored but never read by Run, so a long batch is not stopped, whereas SqlCommand stops a
        /// command after this many seconds.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return oParameterHolder.Parameters; }
        }

        /// <summary>
        /// Does nothing, unlike SqlCommand.Cancel, which asks the server to stop the command.
        /// </summary>
        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqliteParameter();
        }

        /// <summary>
        /// The behavior flags are ignored here, while SqlCommand honours them, CloseConnection for
        /// example.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior eBehavior)
        {
            int liAffected;
            List<DataTable> lltResults = Run(out liAffected);
            if (lltResults.Count == 0)
            {
                // A reader with one result of no columns: the batch returned no rows.
                lltResults.Add(new DataTable());
            }
            return new DataTableReader(lltResults.ToArray());
        }

        public override int ExecuteNonQuery()
        {
            int liAffected;
            Run(out liAffected);
            return liAffected;
        }

        public override object ExecuteScalar()
        {
            int liAffected;
            List<DataTable> lltResults = Run(out liAffected);
            if (lltResults.Count == 0 || lltResults[0].Rows.Count == 0 || lltResults[0].Columns.Count == 0)
            {
                return null;
            }
            return lltResults[0].Rows[0][0];
        }
        #endregion

        #region Private
        private List<DataTable> Run(out int riAffected)
        {
            Dictionary<string, object> loVariables = new Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase);
            foreach (SqliteParameter loParameter in oParameterHolder.Parameters)
            {
                loVariables[loParameter.ParameterName.StartsWith("@") ? loParameter.ParameterName : "@" + loParameter.ParameterName] = loParameter.Value;
            }
            TSqlRunner loRunner = new TSqlRunner((StandInConnection)DbConnection, loVariables);
            loRunner.RunBatch(CommandText);
            riAffected = loRunner.iAffected;
            return loRunner.Results;
        }
        #endregion
    }
}
