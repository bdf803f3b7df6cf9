/*
 * Part of the Oracle stand-in (see OracleConnection.cs): commands, run by PostgreSQL, the
 * parameters of a procedure read from PostgreSQL's catalogue, and the data adapter.
 */
using System.Collections.Generic;
using System.Data.Common;
using Npgsql;

namespace System.Data.OracleClient
{
    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection _parameters = new OracleParameterCollection();
        private OracleConnection _connection;
        private string _commandText = "";

        public OracleCommand()
        {
        }

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            _connection = connection;
        }

        public override string CommandText
        {
            get { return _commandText; }
            set { _commandText = value ?? ""; }
        }

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new OracleConnection Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        public new OracleParameterCollection Parameters
        {
            get { return _parameters; }
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (OracleConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _parameters; }
        }

        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Cancel always throws here, while the real OracleCommand tries to stop a running command.
        /// </summary>
        public override void Cancel()
        {
            throw new NotSupportedException("The Oracle stand-in cannot cancel a command.");
        }

        public override void Prepare()
        {
            throw new NotSupportedException("The Oracle stand-in prepares no command.");
        }

        protected override DbParameter CreateDbParameter()
        {
            return new OracleParameter();
        }

        public override int ExecuteNonQuery()
        {
            if (CommandType != CommandType.StoredProcedure)
            {
                using (NpgsqlCommand command = ToNpgsql())
                    return command.ExecuteNonQuery();
            }
            ExecuteProcedure();
            return -1;
        }

        public override object ExecuteScalar()
        {
            if (CommandType != CommandType.StoredProcedure)
            {
                using (NpgsqlCommand command = ToNpgsql())
                    return command.ExecuteScalar();
            }
            return ExecuteProcedure();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return ToNpgsql().ExecuteReader(behavior);
        }

        /// <summary>
        /// The PostgreSQL command that does this one's work: the text as it is, or a call of the
        /// function named, its input parameters given to the arguments of their names.
        /// </summary>
        private NpgsqlCommand ToNpgsql()
        {
            NpgsqlCommand command = new NpgsqlCommand { Connection = _connection.Npgsql, CommandTimeout = CommandTimeout };
            List<string> arguments = new List<string>();
            foreach (OracleParameter parameter in _parameters)
            {
                // Cursor parameters are skipped and get no value: rows reach the reader straight
                // from the function's result, while the real client hands back each REF CURSOR
                // output parameter as a result set of the reader.
                if (parameter.Direction == ParameterDirection.Output || parameter.Direction == ParameterDirection.ReturnValue
                    || parameter.OracleType == OracleType.Cursor)
                    continue;
                if (CommandType == CommandType.StoredProcedure)
                {
                    string placeholder = "p" + arguments.Count;
                    arguments.Add("\"" + parameter.BareName.ToLowerInvariant().Replace("\"", "\"\"") + "\" => @" + placeholder);
                    command.Parameters.Add(parameter.ToNpgsql(placeholder));
                }
                else
                {
                    command.Parameters.Add(parameter.ToNpgsql(parameter.BareName));
                }
            }
            command.CommandText = CommandType == CommandType.StoredProcedure
                ? "SELECT * FROM " + CommandText + "(" + string.Join(", ", arguments) + ")"
                : CommandText;
            return command;
        }

        /// <summary>
        /// Calls the function, gives each output parameter the column of its name in the first row,
        /// and a ReturnValue parameter the first column that no output parameter took.
        /// </summary>
        /// <returns>the first column of the first row, or null when there is no row</returns>
        private object ExecuteProcedure()
        {
            using (NpgsqlCommand command = ToNpgsql())
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                if (!reader.Read())
                    return null;
                bool[] taken = new bool[reader.FieldCount];
                foreach (OracleParameter parameter in _parameters)
                {
                    if ((parameter.Direction != ParameterDirection.Output && parameter.Direction != ParameterDirection.InputOutput)
                        || parameter.OracleType == OracleType.Cursor)
                        continue;
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (string.Equals(reader.GetName(i), parameter.BareName, StringComparison.OrdinalIgnoreCase))
                        {
                            parameter.Value = OracleTypes.ToClrValue(parameter.OracleType, reader.GetValue(i));
                            taken[i] = true;
                        }
                    }
                }
                foreach (OracleParameter parameter in _parameters)
                {
                    if (parameter.Direction != ParameterDirection.ReturnValue)
                        continue;
                    int column = Array.IndexOf(taken, false);
                    parameter.Value = column == -1 ? DBNull.Value : OracleTypes.ToClrValue(parameter.OracleType, reader.GetValue(column));
                }
                return reader.GetValue(0);
            }
        }
    }

    public sealed class OracleCommandBuilder
    {
        // A function's arguments in order: their names, modes and types, then what it returns.
        private const string FunctionSql =
            "SELECT coalesce(p.proargnames, ARRAY[]::text[]), coalesce(p.proargmodes::text[], ARRAY[]::text[]), " +
            "ARRAY(SELECT t.typname::text FROM unnest(coalesce(p.proallargtypes, p.proargtypes::oid[])) WITH ORDINALITY a(type, n) " +
            "JOIN pg_type t ON t.oid = a.type ORDER BY a.n), r.typname::text, p.proretset " +
            "FROM pg_proc p JOIN pg_type r ON r.oid = p.prorettype WHERE p.oid = @name::regproc";

        /// <summary>
        /// Gives the command the parameters of the function that it names: first a ReturnValue
        /// parameter where the function returns one value, then its arguments in order. A function
        /// that returns rows hands them to the reader, so its row columns are no parameters.
        /// </summary>
        public static void DeriveParameters(OracleCommand command)
        {
            command.Parameters.Clear();
            using (NpgsqlCommand query = new NpgsqlCommand(FunctionSql, command.Connection.Npgsql))
            {
                query.Parameters.AddWithValue("name", command.CommandText);
                using (NpgsqlDataReader reader = query.ExecuteReader())
                {
                    reader.Read();
                    string[] names = reader.GetFieldValue<string[]>(0);
                    string[] modes = reader.GetFieldValue<string[]>(1);
                    string[] types = reader.GetFieldValue<string[]>(2);
                    string returns = reader.GetString(3);
                    bool returnsRows = reader.GetBoolean(4);

                    bool hasOutputs = false;
                    for (int i = 0; i < types.Length; i++)
                    {
                        string mode = modes.Length > 0 ? modes[i] : "i";
                        if (mode == "t" || (mode == "o" && returnsRows))
                            continue;
                        hasOutputs |= mode != "i" && mode != "v";
                        command.Parameters.Add(new OracleParameter
                        {
                            ParameterName = names.Length > 0 ? names[i] : "",
                            OracleType = OracleTypes.FromPostgresName(types[i]),
                            Direction = mode == "o" ? ParameterDirection.Output
                                : mode == "b" ? ParameterDirection.InputOutput : ParameterDirection.Input
                        });
                    }
                    if (!returnsRows && !hasOutputs && returns != "void")
                    {
                        command.Parameters.Insert(0, new OracleParameter
                        {
                            ParameterName = "RETURN_VALUE",
                            OracleType = OracleTypes.FromPostgresName(returns),
                            Direction = ParameterDirection.ReturnValue
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// The real OracleDataAdapter has constructors that take a select command, or a command text
    /// with a connection, and OracleCommand-typed command properties; this one adds nothing to
    /// DbDataAdapter.
    /// </summary>
    public sealed class OracleDataAdapter : DbDataAdapter
    {
    }
}
