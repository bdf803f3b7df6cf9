/*
 * Stand-in for the System.Data.OracleClient assembly, for an Oracle server, which no machine here
 * has. It holds only the types and members that BRIMEBEX calls, directly or through
 * DbProviderFactories and DbDataAdapter, and hands every command to PostgreSQL through Npgsql.
 * The connection string is Oracle's own form, "Data Source=host:port/database;User Id=...;
 * Password=...". A text command runs as it is, its ":name" placeholders bound to the parameters
 * of that name. A stored procedure runs the PostgreSQL function of that name, its input
 * parameters bound to the function's arguments by name: output parameters get the function's OUT
 * values, a ReturnValue parameter the value that it returns, and a Cursor parameter is not an
 * argument: the function's rows are what ExecuteReader reads, as a ref cursor's are on Oracle.
 * Each OracleType stands for the PostgreSQL type of the same meaning (see OracleParameter.cs).
 */
using System.Data.Common;
using Npgsql;

namespace System.Data.OracleClient
{
    public sealed class OracleClientFactory : DbProviderFactory
    {
        public static readonly OracleClientFactory Instance = new OracleClientFactory();

        private OracleClientFactory()
        {
        }

        public override DbCommand CreateCommand()
        {
            return new OracleCommand();
        }

        public override DbConnection CreateConnection()
        {
            return new OracleConnection();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new OracleDataAdapter();
        }
    }

    public sealed class OracleConnection : DbConnection
    {
        private readonly NpgsqlConnection _connection = new NpgsqlConnection();
        private string _connectionString = "";

        public OracleConnection()
        {
        }

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal NpgsqlConnection Npgsql
        {
            get { return _connection; }
        }

        /// <summary>Oracle's "Data Source=host:port/database;User Id=...;Password=...", kept as
        /// given and handed on to PostgreSQL in its own form.</summary>
        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                DbConnectionStringBuilder oracle = new DbConnectionStringBuilder { ConnectionString = value ?? "" };
                NpgsqlConnectionStringBuilder postgres = new NpgsqlConnectionStringBuilder();
                object dataSource, user, password;
                if (oracle.TryGetValue("Data Source", out dataSource))
                {
                    string[] serverAndDatabase = ((string)dataSource).Split('/');
                    string[] hostAndPort = serverAndDatabase[0].Split(':');
                    postgres.Host = hostAndPort[0];
                    if (hostAndPort.Length > 1)
                        postgres.Port = int.Parse(hostAndPort[1]);
                    if (serverAndDatabase.Length > 1)
                        postgres.Database = serverAndDatabase[1];
                }
                if (oracle.TryGetValue("User Id", out user))
                    postgres.Username = (string)user;
                if (oracle.TryGetValue("Password", out password))
                    postgres.Password = (string)password;
                _connection.ConnectionString = postgres.ConnectionString;
                _connectionString = value;
            }
        }

        public override string Database
        {
            get { return _connection.Database; }
        }

        public override string DataSource
        {
            get { return _connection.DataSource; }
        }

        public override string ServerVersion
        {
            get { return _connection.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return _connection.State; }
        }

        public override void Open()
        {
            _connection.Open();
        }

        public override void Close()
        {
            _connection.Close();
        }

        public override void ChangeDatabase(string databaseName)
        {
            _connection.ChangeDatabase(databaseName);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException("The Oracle stand-in has no transactions.");
        }

        protected override DbCommand CreateDbCommand()
        {
            return new OracleCommand(null, this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _connection.Dispose();
            base.Dispose(disposing);
        }
    }
}
