// The stand-in for SQL Server: parses T-SQL with ScriptDom and runs each statement on SQLite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    /// <summary>
    /// Error of the stand-in, for T-SQL that it cannot parse or run
    /// </summary>
    public sealed class StandInException : DbException
    {
        public StandInException(string sMessage) : base(sMessage)
        {
        }
    }

    /// <summary>
    /// Runs a T-SQL batch or GO script on the SQLite connection of a StandInConnection: IF [NOT]
    /// EXISTS and other IF tests are evaluated and the branch run, procedures are kept in a table
    /// and run with their arguments bound to their @parameters, and every other statement is
    /// written out again as SQLite SQL.
    /// </summary>
    internal sealed class TSqlRunner
    {
        #region private variables
        private const string PROCEDURE_TABLE = "STANDIN_PROCEDURES";
        /// <summary>
        /// GETDATE() becomes this text to the millisecond; in a computed column it is read as
        /// String, where SQL Server gives DateTime, while a DATETIME column converts it on read.
        /// </summary>
        private const string NOW = "(strftime('%Y-%m-%d %H:%M:%f','now','localtime'))";
        private readonly StandInConnection oConnection;
        private readonly Dictionary<string, object> oVariables;
        #endregion

        #region Internal
        /// <summary>
        /// Result sets of the SELECT statements that ran, in order
        /// </summary>
        internal List<DataTable> Results = new List<DataTable>();
        /// <summary>
        /// Rows changed by the statements that ran
        /// </summary>
        internal int iAffected;

        internal TSqlRunner(StandInConnection voConnection, Dictionary<string, object> voVariables)
        {
            oConnection = voConnection;
            oVariables = voVariables;
        }

        /// <summary>
        /// Runs every statement of every batch of the text
        /// </summary>
        internal void RunBatch(string sSQL)
        {
            // Text split by GO lines runs here as several batches in one call, whereas SqlCommand
            // sends GO to the server, which rejects it as a syntax error.
            foreach (TSqlBatch loBatch in Parse(sSQL).Batches)
            {
                foreach (TSqlStatement loStatement in loBatch.Statements)
                {
                    RunStatement(loStatement);
                }
            }
        }
        #endregion

        #region Statements
        private static TSqlScript Parse(string sSQL)
        {
            IList<ParseError> loErrors;
            TSqlFragment loFragment = new TSql160Parser(true).Parse(new StringReader(sSQL ?? string.Empty), out loErrors);
            if (loErrors.Count > 0)
            {
                throw new StandInException("Incorrect syntax at line " + loErrors[0].Line + ": " + loErrors[0].Message);
            }
            return (TSqlScript)loFragment;
        }

        private void RunStatement(TSqlStatement voStatement)
        {
            if (voStatement is IfStatement loIf)
            {
                if (Convert.ToInt64(Scalar("SELECT CASE WHEN " + Translate(loIf.Predicate) + " THEN 1 ELSE 0 END")) == 1)
                {
                    RunStatement(loIf.ThenStatement);
                }
                else if (loIf.ElseStatement != null)
                {
                    RunStatement(loIf.ElseStatement);
                }
            }
            else if (voStatement is BeginEndBlockStatement loBlock)
            {
                foreach (TSqlStatement loInner in loBlock.StatementList.Statements)
                {
                    RunStatement(loInner);
                }
            }
            else if (voStatement is CreateProcedureStatement loProcedure)
            {
                NonQuery("CREATE TABLE IF NOT EXISTS " + PROCEDURE_TABLE + " (NAME TEXT PRIMARY KEY COLLATE NOCASE, SOURCE TEXT)");
                // INSERT OR REPLACE lets a second CREATE PROCEDURE of the same name replace the
                // first, where SQL Server fails because the procedure already exists; the schema
                // part of the name is dropped.
                NonQuery("INSERT OR REPLACE INTO " + PROCEDURE_TABLE + " (NAME, SOURCE) VALUES (@STANDIN_NAME, @STANDIN_SOURCE)",
                    new Dictionary<string, object> {
                        { "@STANDIN_NAME", loProcedure.ProcedureReference.Name.BaseIdentifier.Value },
                        { "@STANDIN_SOURCE", OriginalText(loProcedure) } });
            }
            else if (voStatement is ExecuteStatement loExecute)
            {
                RunProcedure(loExecute);
            }
            else if (voStatement is SelectStatement loSelect && loSelect.Into == null)
            {
                Results.Add(Query(Translate(voStatement), oVariables));
            }
            else if (voStatement is PredicateSetStatement)
            {
                // SET NOCOUNT and other session options have no effect here.
            }
            else
            {
                iAffected += NonQuery(Translate(voStatement), oVariables);
            }
        }

        private void RunProcedure(ExecuteStatement voExecute)
        {
            ExecutableProcedureReference loReference = voExecute.ExecuteSpecification.ExecutableEntity as ExecutableProcedureReference;
            if (loReference == null || loReference.ProcedureReference.ProcedureReference == null)
            {
                throw new StandInException("Only EXEC of a procedure by name is supported.");
            }
            string lsName = loReference.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value;
            object loSource = null;
            if (Convert.ToInt64(Scalar("SELECT COUNT(*) FROM sqlite_master WHERE name = '" + PROCEDURE_TABLE + "'")) > 0)
            {
                loSource = Scalar("SELECT SOURCE FROM " + PROCEDURE_TABLE + " WHERE NAME = @STANDIN_NAME",
                    new Dictionary<string, object> { { "@STANDIN_NAME", lsName } });
            }
            if (loSource == null || loSource == DBNull.Value)
            {
                throw new StandInException("Could not find stored procedure '" + lsName + "'.");
            }
            CreateProcedureStatement loProcedure = (CreateProcedureStatement)Parse((string)loSource).Batches[0].Statements[0];

            Dictionary<string, object> loArguments = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int liArg = 0; liArg < loReference.Parameters.Count; liArg++)
            {
                ExecuteParameter loArg = loReference.Parameters[liArg];
                // Named and positional arguments may be mixed in any order here, and an argument
                // marked OUTPUT gets no value back, unlike SQL Server.
                if (liArg >= loProcedure.Parameters.Count && loArg.Variable == null)
                {
                    throw new StandInException("Procedure " + lsName + " has too many arguments specified.");
                }
                string lsParameter = loArg.Variable != null ? loArg.Variable.Name : loProcedure.Parameters[liArg].VariableName.Value;
                loArguments[lsParameter] = Scalar("SELECT " + Translate(loArg.ParameterValue));
            }
            Dictionary<string, object> loBound = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (ProcedureParameter loParameter in loProcedure.Parameters)
            {
                object loValue;
                if (!loArguments.TryGetValue(loParameter.VariableName.Value, out loValue))
                {
                    if (loParameter.Value == null)
                    {
                        throw new StandInException("Procedure " + lsName + " expects parameter '" + loParameter.VariableName.Value + "', which was not supplied.");
                    }
                    loValue = Scalar("SELECT " + Translate(loParameter.Value));
                }
                // ClrType drops the length, so a text longer than VARCHAR(n) is passed whole,
                // where SQL Server cuts it to n characters.
                loBound[loParameter.VariableName.Value] = ToDeclaredType(loValue, loParameter.DataType);
            }

            TSqlRunner loBody = new TSqlRunner(oConnection, loBound);
            foreach (TSqlStatement loStatement in loProcedure.StatementList.Statements)
            {
                loBody.RunStatement(loStatement);
            }
            Results.AddRange(loBody.Results);
            iAffected += loBody.iAffected;
        }

        private static object ToDeclaredType(object voValue, DataTypeReference voType)
        {
            Type loType = voType is SqlDataTypeReference loSqlType ? ClrType(loSqlType.SqlDataTypeOption.ToString()) : null;
            if (voValue == null || voValue == DBNull.Value || loType == null || loType == typeof(DateTime))
            {
                return voValue ?? DBNull.Value;
            }
            return Convert.ChangeType(voValue, loType == typeof(int) ? typeof(long) : loType, CultureInfo.InvariantCulture);
        }
        #endregion

        #region SQLite
        private SqliteCommand NewCommand(string sSQL, Dictionary<string, object> voVariables)
        {
            SqliteCommand loCommand = oConnection.Sqlite.CreateCommand();
            loCommand.Transaction = oConnection.oTransaction;
            loCommand.CommandText = sSQL;
            if (voVariables != null)
            {
                foreach (KeyValuePair<string, object> loVariable in voVariables)
                {
                    loCommand.Parameters.AddWithValue(loVariable.Key, loVariable.Value ?? DBNull.Value);
                }
            }
            return loCommand;
        }

        private int NonQuery(string sSQL, Dictionary<string, object> voVariables = null)
        {
            using (SqliteCommand loCommand = NewCommand(sSQL, voVariables))
            {
                return Math.Max(loCommand.ExecuteNonQuery(), 0);
            }
        }

        private object Scalar(string sSQL, Dictionary<string, object> voVariables = null)
        {
            using (SqliteCommand loCommand = NewCommand(sSQL, voVariables ?? oVariables))
            {
                return loCommand.ExecuteScalar();
            }
        }

        /// <summary>
        /// Reads a result set into a table whose column types follow the declared column types,
        /// as SQL Server gives them; a computed column takes the type of its values
        /// </summary>
        private DataTable Query(string sSQL, Dictionary<string, object> voVariables)
        {
            DataTable ldtResult = new DataTable();
            List<object[]> lloRows = new List<object[]>();
            using (SqliteCommand loCommand = NewCommand(sSQL, voVariables))
            using (SqliteDataReader loReader = loCommand.ExecuteReader())
            {
                Type[] loaTypes = new Type[loReader.FieldCount];
                for (int liColumn = 0; liColumn < loReader.FieldCount; liColumn++)
                {
                    try
                    {
                        loaTypes[liColumn] = ClrType(loReader.GetDataTypeName(liColumn));
                    }
                    catch (InvalidOperationException)
                    {
                        loaTypes[liColumn] = null;
                    }
                }
                while (loReader.Read())
                {
                    object[] loaValues = new object[loReader.FieldCount];
                    loReader.GetValues(loaValues);
                    lloRows.Add(loaValues);
                }
                for (int liColumn = 0; liColumn < loReader.FieldCount; liColumn++)
                {
                    string lsName = loReader.GetName(liColumn);
                    for (int liSuffix = 1; ldtResult.Columns.Contains(lsName); liSuffix++)
                    {
                        lsName = loReader.GetName(liColumn) + liSuffix;
                    }
                    ldtResult.Columns.Add(lsName, loaTypes[liColumn] ?? ValueType(lloRows, liColumn));
                }
            }
            foreach (object[] loaValues in lloRows)
            {
                for (int liColumn = 0; liColumn < loaValues.Length; liColumn++)
                {
                    Type loType = ldtResult.Columns[liColumn].DataType;
                    if (loaValues[liColumn] != DBNull.Value && loaValues[liColumn].GetType() != loType)
                    {
                        loaValues[liColumn] = Convert.ChangeType(loaValues[liColumn], loType, CultureInfo.InvariantCulture);
                    }
                }
                ldtResult.Rows.Add(loaValues);
            }
            ldtResult.AcceptChanges();
            return ldtResult;
        }

        /// <summary>
        /// .NET type of a declared SQL Server column type; null for SQLite's own storage classes,
        /// which a column without a declared type reports
        /// </summary>
        private static Type ClrType(string sDeclared)
        {
            string lsType = (sDeclared ?? string.Empty).Split('(')[0].Trim().ToUpperInvariant();
            switch (lsType)
            {
                // TINYINT and SMALLINT are read as Int32, where SqlClient gives Byte and Int16;
                // REAL, UNIQUEIDENTIFIER, VARBINARY, TIME and TEXT give null and take their type
                // from the values.
                case "INT": case "SMALLINT": case "TINYINT": return typeof(int);
                case "BIGINT": return typeof(long);
                case "BIT": return typeof(bool);
                case "DATETIME": case "DATE": case "SMALLDATETIME": case "DATETIME2": return typeof(DateTime);
                case "VARCHAR": case "NVARCHAR": case "CHAR": case "NCHAR": case "NTEXT": return typeof(string);
                case "FLOAT": return typeof(double);
                case "DECIMAL": case "NUMERIC": case "MONEY": return typeof(decimal);
                default: return null;
            }
        }

        /// <summary>
        /// Type of a computed column from its values: whole numbers that fit are Int32, as
        /// SQL Server types COUNT(*) and integer literals
        /// </summary>
        private static Type ValueType(List<object[]> vlRows, int iColumn)
        {
            List<object> lloValues = vlRows.Select(loaRow => loaRow[iColumn]).Where(loValue => loValue != DBNull.Value).ToList();
            // The type here follows the rows returned, so a computed column can come back as
            // String when every row is null, or as Int64 once a value passes Int32, where SQL
            // Server types it by the expression alone.
            if (lloValues.Count == 0)
            {
                return typeof(string);
            }
            if (lloValues.All(loValue => loValue is long))
            {
                return lloValues.All(loValue => (long)loValue >= int.MinValue && (long)loValue <= int.MaxValue) ? typeof(int) : typeof(long);
            }
            if (lloValues.All(loValue => loValue is long || loValue is double))
            {
                return typeof(double);
            }
            return lloValues.All(loValue => loValue is byte[]) ? typeof(byte[]) : typeof(string);
        }
        #endregion

        #region Translation
        private static string OriginalText(TSqlFragment voFragment)
        {
            StringBuilder lsbText = new StringBuilder();
            for (int liToken = voFragment.FirstTokenIndex; liToken <= voFragment.LastTokenIndex; liToken++)
            {
                lsbText.Append(voFragment.ScriptTokenStream[liToken].Text);
            }
            return lsbText.ToString();
        }

        /// <summary>
        /// Writes a fragment out again as SQLite SQL: its tokens with the rewrites that Rewriter
        /// collects, a space between two word tokens that T-SQL lets touch (=5AND), N'' literals
        /// as plain ones, INSERT with INTO and DELETE with FROM
        /// </summary>
        private static string Translate(TSqlFragment voFragment)
        {
            Rewriter loRewriter = new Rewriter();
            voFragment.Accept(loRewriter);
            IList<TSqlParserToken> loTokens = voFragment.ScriptTokenStream;
            StringBuilder lsbSQL = new StringBuilder();
            bool lbPreviousWord = false;
            string lsText;
            for (int liToken = voFragment.FirstTokenIndex; liToken <= voFragment.LastTokenIndex; liToken++)
            {
                TSqlParserToken loToken = loTokens[liToken];
                if (!loRewriter.Skip.Contains(liToken))
                {
                    if (loToken.TokenType == TSqlTokenType.WhiteSpace || loToken.TokenType == TSqlTokenType.SingleLineComment ||
                        loToken.TokenType == TSqlTokenType.MultilineComment)
                    {
                        lsbSQL.Append(' ');
                        lbPreviousWord = false;
                        continue;
                    }
                    if (!loRewriter.Replace.TryGetValue(liToken, out lsText))
                    {
                        lsText = loToken.Text;
                        if (loToken.TokenType == TSqlTokenType.UnicodeStringLiteral)
                        {
                            lsText = lsText.Substring(1);
                        }
                        else if (loToken.TokenType == TSqlTokenType.Insert && NextTokenType(loTokens, liToken) != TSqlTokenType.Into)
                        {
                            lsText += " INTO";
                        }
                        else if (loToken.TokenType == TSqlTokenType.Delete && NextTokenType(loTokens, liToken) != TSqlTokenType.From)
                        {
                            lsText += " FROM";
                        }
                    }
                    if (lbPreviousWord && IsWordCharacter(lsText[0]))
                    {
                        lsbSQL.Append(' ');
                    }
                    lsbSQL.Append(lsText);
                    lbPreviousWord = IsWordCharacter(lsText[lsText.Length - 1]);
                }
                if (loRewriter.After.TryGetValue(liToken, out lsText))
                {
                    lsbSQL.Append(lsText);
                    lbPreviousWord = false;
                }
            }
            return lsbSQL.ToString();
        }

        private static TSqlTokenType NextTokenType(IList<TSqlParserToken> voTokens, int iToken)
        {
            for (int liToken = iToken + 1; liToken < voTokens.Count; liToken++)
            {
                if (voTokens[liToken].TokenType != TSqlTokenType.WhiteSpace && voTokens[liToken].TokenType != TSqlTokenType.SingleLineComment &&
                    voTokens[liToken].TokenType != TSqlTokenType.MultilineComment)
                {
                    return voTokens[liToken].TokenType;
                }
            }
            return TSqlTokenType.EndOfFile;
        }

        private static bool IsWordCharacter(char cValue)
        {
            return char.IsLetterOrDigit(cValue) || cValue == '_' || cValue == '@' || cValue == '#' || cValue == '\'' || cValue == '[' || cValue == ']' || cValue == '"';
        }

        /// <summary>
        /// Collects the token rewrites that SQLite needs: TOP n as LIMIT n, GETDATE() as the local
        /// time, ISNULL and LEN by their SQLite names, + between texts as ||, and text columns
        /// compared without case, as SQL Server's default collation does
        /// </summary>
        private sealed class Rewriter : TSqlFragmentVisitor
        {
            internal HashSet<int> Skip = new HashSet<int>();
            internal Dictionary<int, string> Replace = new Dictionary<int, string>();
            internal Dictionary<int, string> After = new Dictionary<int, string>();

            public override void Visit(QuerySpecification voNode)
            {
                if (voNode.TopRowFilter != null)
                {
                    for (int liToken = voNode.TopRowFilter.FirstTokenIndex; liToken <= voNode.TopRowFilter.LastTokenIndex; liToken++)
                    {
                        Skip.Add(liToken);
                    }
                    // Only the TOP expression is kept, so TOP 10 PERCENT returns ten rows and WITH
                    // TIES adds none, where SQL Server returns a tenth of the rows or the tied
                    // ones.
                    After[voNode.LastTokenIndex] = " LIMIT " + Translate(voNode.TopRowFilter.Expression) + " ";
                }
            }

            public override void Visit(FunctionCall voNode)
            {
                switch (voNode.FunctionName.Value.ToUpperInvariant())
                {
                    case "GETDATE":
                        Replace[voNode.FirstTokenIndex] = NOW;
                        for (int liToken = voNode.FirstTokenIndex + 1; liToken <= voNode.LastTokenIndex; liToken++)
                        {
                            Skip.Add(liToken);
                        }
                        break;
                    case "ISNULL":
                        // IFNULL does not cast the result to the first argument's type as SQL
                        // Server's ISNULL does, so a longer replacement text is not cut.
                        Replace[voNode.FunctionName.FirstTokenIndex] = "IFNULL";
                        break;
                    case "LEN":
                        // SQL Server's LEN ignores trailing spaces and SQLite's LENGTH counts
                        // them: LEN('ab  ') is 2 there and 4 here.
                        Replace[voNode.FunctionName.FirstTokenIndex] = "LENGTH";
                        break;
                }
            }

            public override void Visit(BinaryExpression voNode)
            {
                // A + between two text columns, with no literal, stays +, which SQLite evaluates
                // as numeric addition where SQL Server joins the texts.
                if (voNode.BinaryExpressionType == BinaryExpressionType.Add &&
                    (voNode.FirstExpression is StringLiteral || voNode.SecondExpression is StringLiteral))
                {
                    for (int liToken = voNode.FirstExpression.LastTokenIndex + 1; liToken < voNode.SecondExpression.FirstTokenIndex; liToken++)
                    {
                        if (voNode.ScriptTokenStream[liToken].TokenType == TSqlTokenType.Plus)
                        {
                            Replace[liToken] = "||";
                        }
                    }
                }
            }

            public override void Visit(ColumnDefinition voNode)
            {
                if (voNode.DataType != null && ClrType(voNode.DataType.Name.BaseIdentifier.Value) == typeof(string))
                {
                    // NOCASE folds only the ASCII letters A to Z and compares trailing spaces,
                    // while SQL Server's case-insensitive collations also fold other letters and
                    // ignore trailing spaces in =.
                    After[voNode.DataType.LastTokenIndex] = " COLLATE NOCASE ";
                }
            }
        }
        #endregion
    }
}
