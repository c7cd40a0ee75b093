// Stand-in for the Oracle clients (System.Data.OracleClient and ODP.NET's Oracle.DataAccess.Client),
// not Oracle's code: only the members DBLib calls. Every statement goes to MariaDB through
// MySqlConnector, each session in sql_mode=ORACLE; the real Oracle clients replace this assembly in
// a deployment.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.OracleClient
{
    public class OracleConnection : DbConnection
    {
        internal readonly MySqlConnection Inner;

        public OracleConnection(string connectionString)
        {
            // ALTER SESSION values are kept as user variables, which MySqlConnector must let through.
            Inner = new MySqlConnection(new MySqlConnectionStringBuilder(connectionString) { AllowUserVariables = true }.ConnectionString);
        }

        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Close() => Inner.Close();

        public override void Open()
        {
            // A transaction left by a session that the server ended goes with that session.
            transaction?.Dispose();
            Inner.Open();
            new MySqlCommand("SET sql_mode = ORACLE", Inner).ExecuteNonQuery();
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        MySqlTransaction transaction;
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => transaction = Inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => new OracleCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class OracleCommand : DbCommand
    {
        // Quoted text is kept; ":name" becomes "@name"; the word sql, reserved by MariaDB, is quoted.
        static readonly Regex Markers = new Regex("'[^']*'|\"[^\"]*\"|:(\\w+)|\\bsql\\b", RegexOptions.IgnoreCase);
        static readonly Regex AlterSession = new Regex(@"^\s*ALTER\s+SESSION\s+SET\s+(\w+)\s*=", RegexOptions.IgnoreCase);
        readonly OracleParameterCollection parameters = new OracleParameterCollection();

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public override bool DesignTimeVisible { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection => parameters;

        /// <summary>
        /// Cancel does nothing in this stub, whereas the Oracle clients try to stop the command
        /// running on the connection.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new OracleParameter();

        public override int ExecuteNonQuery()
        {
            MySqlCommand cmd = Build();
            int count = cmd.ExecuteNonQuery();
            foreach (DbParameter p in parameters.List.Where(p => p.Direction != ParameterDirection.Input))
                p.Value = cmd.Parameters["@" + p.ParameterName].Value;
            return count;
        }

        public override object ExecuteScalar() => Build().ExecuteScalar();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Build().ExecuteReader(behavior);

        MySqlCommand Build()
        {
            var transaction = DbTransaction as MySqlTransaction;
            // A transaction that has already ended is ignored, as the Oracle providers do.
            if (transaction != null && transaction.Connection == null)
                transaction = null;
            string text = AlterSession.Replace(CommandText, m => "SET @" + m.Groups[1].Value + " =");
            text = Markers.Replace(text, m => m.Groups[1].Success ? "@" + m.Groups[1].Value : m.Value[0] == '\'' || m.Value[0] == '"' ? m.Value : "\"" + m.Value + "\"");
            var cmd = new MySqlCommand(text, ((OracleConnection)DbConnection).Inner, transaction) { CommandTimeout = CommandTimeout, CommandType = CommandType };
            foreach (DbParameter p in parameters.List)
                cmd.Parameters.Add(new MySqlParameter("@" + p.ParameterName, p.Value ?? DBNull.Value) { Direction = p.Direction });
            return cmd;
        }
    }

    public class OracleDataAdapter : DbDataAdapter
    {
        /// <summary>
        /// Only this constructor exists here; the Oracle clients' adapters can also be built from
        /// query text with a connection or a connection string.
        /// </summary>
        public OracleDataAdapter(OracleCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }

    public class OracleParameter : DbParameter
    {
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { }
    }

    class OracleParameterCollection : DbParameterCollection
    {
        internal readonly List<DbParameter> List = new List<DbParameter>();

        public override int Count => List.Count;
        public override object SyncRoot => List;
        public override int Add(object value) { List.Add((DbParameter)value); return List.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() => List.Clear();
        public override bool Contains(object value) => List.Contains(value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)List).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => List.GetEnumerator();
        public override int IndexOf(object value) => List.IndexOf((DbParameter)value);
        public override int IndexOf(string parameterName) => List.FindIndex(p => p.ParameterName == parameterName);
        public override void Insert(int index, object value) => List.Insert(index, (DbParameter)value);
        public override void Remove(object value) => List.Remove((DbParameter)value);
        public override void RemoveAt(int index) => List.RemoveAt(index);
        public override void RemoveAt(string parameterName) => List.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => List[index];
        protected override DbParameter GetParameter(string parameterName) => List[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => List[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => List[IndexOf(parameterName)] = value;
    }
}

namespace Oracle.DataAccess.Client
{
    public class OracleConnection : System.Data.OracleClient.OracleConnection
    {
        public OracleConnection(string connectionString) : base(connectionString) { }
    }

    public class OracleCommand : System.Data.OracleClient.OracleCommand
    {
        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }
    }
}
