// The stand-in for SQL Server: an ADO.NET provider factory whose connections run T-SQL on SQLite.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Provider factory of the stand-in; Config.ini names it by its assembly-qualified name
    /// </summary>
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        /// <summary>
        /// The one instance, as ADO.NET providers expose it
        /// </summary>
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        /// <summary>
        /// A connection to the SQLite file named by "Data Source" in the connection string
        /// </summary>
        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }

        /// <summary>
        /// A command that runs T-SQL
        /// </summary>
        public override DbCommand CreateCommand()
        {
            return new StandInCommand();
        }

        /// <summary>
        /// A parameter, bound by name
        /// </summary>
        public override DbParameter CreateParameter()
        {
            return new SqliteParameter();
        }
    }
}
