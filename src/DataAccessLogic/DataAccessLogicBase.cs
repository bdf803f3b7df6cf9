using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using BRIMEBEX.BusinessEntity;
using BRIMEBEX.Helpers;
using BRIMEBEX.Helpers.Sql;
using BRIMEBEX.Helpers.Oracle;

using System.Xml;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace BRIMEBEX.DataAccessLogic
{
    public abstract class DataAccessLogicBase
        : IDisposable
    {
        #region "Delegates"
        protected delegate void ORMInjection<T>(IDataReader reader, T entity);
        #endregion

        #region "Fields"
        private string _applicationKey = "";
        private string _connectionString = "";
        private string _providerName = "System.Data.SqlClient";
        private bool _isInitialised;
        private IDbConnection _connection;
        private IDbCommand _command;
        private bool _disposed;
        private string _commandText;
        private CommandType _commandType;
        private int _commandTimeOut;
        #endregion

        #region "Private Properties"
        private bool isConnectionStateOpen
        {
            get { return _connection != null && _connection.State == ConnectionState.Open; }
        }
        #endregion

        #region "Protected Properties"
        protected int CommandTimeOut
        {
            get { return _commandTimeOut; }
            set { _commandTimeOut = value; }
        }
        protected string CommandText
        {
            get { return _commandText; }
            set { _commandText = value; }
        }
        protected CommandType CommandType
        {
            get { return _commandType; }
            set { _commandType = value; }
        }
        protected IDbConnection Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }
        protected IDbCommand Command
        {
            get
            {
                if (_command == null)
                {
                    _command = DbProviderFactories.GetFactory(_providerName).CreateCommand();
                }

                return _command;
            }
        }
        #endregion

        #region "Public Properties"

        public string ApplicationKey
        {
            get { return _applicationKey; }
            set { _applicationKey = value; }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public string ProviderName
        {
            get { return _providerName; }
            set { _providerName = value; }
        }
        #endregion

        #region "Constructors"

        public DataAccessLogicBase(string applicationKey)
        {
            this.Initialise(applicationKey);
        }

        public DataAccessLogicBase()
        {
            this.Initialise("");
        }
        #endregion

        #region "Private Helper Methods"
        private void EnsureInitialised()
        {
            if (!_isInitialised)
            {
                throw new InvalidOperationException("This class has not been initialised. Please call the Initialise() method.");
            }

            if (string.IsNullOrEmpty(_connectionString))
                throw new MissingMemberException("ConnectionString not set");
        }
        #endregion

        #region "Protected Helper Methods"
        protected void Initialise(string applicationKey)
        {
            if (!_isInitialised)
            {
                
                // setup the connection string
                _connectionString = "";
                _commandType = CommandType.StoredProcedure;
                _applicationKey = applicationKey;

                // set the flag to initialised
                _isInitialised = true;
            }
        }


        /// <summary>
        /// Basic dispose of disposable objects created during construction
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Called in the Finaliser and Dispose to cleanup the connection obejct 
        /// </summary>
        /// <param name="disposing">True if object is being disposed; otherwise false for when finalised.
        /// Finalisers should clean up unmanaged resources so nothing to try to dispose when finalising</param>
        protected void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (_connection != null)
                {
                    if (_connection.State != ConnectionState.Closed)
                    {
                        _connection.Close();
                    }
                    _connection.Dispose();
                }

                if (_command != null)
                {
                    _command.Dispose();
                }

            }
            _disposed = true;
        }

        public override string ToString()
        {
            return this.ConnectionString;
        }
        #endregion

        #region "Data Helper Methods"
        protected void PrepareConnection()
        {
            PrepareConnection(false);
        }
        /// <summary>
        /// Creates a new connection based upon the connection string provided
        /// </summary>
        /// <param name="createNewAmbientConnection">indicates if we want to create a connection
        /// separate to the ambient one</param>
        protected void PrepareConnection(bool createNewAmbientConnection)
        {
            EnsureInitialised();
            if ((_connection == null) || (createNewAmbientConnection))
            {
                _connection = DbProviderFactories.GetFactory(_providerName).CreateConnection();
                _connection.ConnectionString = _connectionString;
            }
        }
        private void PrepareCommand()
        {
            if (this.Connection.State != ConnectionState.Open)
                this.Connection.Open();
            this.Command.Connection = this.Connection;

            // set the command text and type
            this.Command.CommandText = this.CommandText;
            this.Command.CommandType = this.CommandType;
            this.Command.CommandTimeout = _commandTimeOut;
        }
        /// <summary>
        /// Method that clears all the parameters from the stored proceedure collection
        /// </summary>
        protected void ClearAllParameters()
        {
            this.Command.Parameters.Clear();
        }
        /// <summary>
        /// Discovers parameters for a given stored procedure
        /// </summary>
        protected void DiscoverParameters()
        {
            DiscoverParameters(false);
        }
        /// <summary>
        /// Discovers parameters for a given stored procedure
        /// </summary>
        /// <param name="includeReturnValueParameter"> true to include a the recordset return value</param>
        protected void DiscoverParameters(bool includeReturnValueParameter)
        {
            if (string.IsNullOrEmpty(this._connectionString))
                throw new MissingFieldException("ConnectionString not set");
            if (string.IsNullOrEmpty(_commandText))
                throw new MissingFieldException("CommandText not set");

            IDataParameter[] sprocparams = DBHelperFactories.GetFactory(_providerName).CreateParameterCacheHelper().GetSpParameterSet(_connectionString, _commandText, includeReturnValueParameter);

            this.ClearAllParameters();
            this.AddParameters(sprocparams);
        }

        /// <summary>
        /// Adds a return parameter to the command
        /// </summary>
        protected void AddReturnParameter()
        {
            if (!DBParameterHelper.HasAddedReturnParam(this.Command.Parameters))
            {
                IDataParameter param = DBHelperFactories.GetFactory(_providerName).CreateParameterHelper().CreateReturnParameter();
                
                AddParameter(param);
            }
        }
        /// <summary>
        /// Adds an existing parameter object to the command
        /// </summary>
        /// <param name="param">The parameter to add</param>
        protected void AddParameter(IDataParameter param)
        {
            Command.Parameters.Add(param);
        }
        /// <summary>
        /// Adds an existing parameter array to the command
        /// </summary>
        /// <param name="parameters">The parameters to add</param>
        protected void AddParameters(params IDataParameter[] parameters)
        {
            foreach (IDataParameter parameter in parameters)
            {
                this.AddParameter(parameter);
            }
        }
        
        /// <summary>
        /// Adds an input parameter with a given type
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dbType"></param>
        protected void AddInParameter(string name, SqlDbType dbType)
        {
            this.AddParameter(SqlParameterHelper.CreateParameter(name, dbType, 0, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Default, null));
        }

        /// <summary>
        /// Adds an input parameter with a given type
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dbType"></param>
        protected void AddInParameter(string name, CustomDbType dbType)
        {
            this.AddParameter(OracleParameterHelper.CreateParameter(name, DBTypeConvertor.ToOracleDbType(dbType), 0, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Default, null));
        }

        /// <summary>
        /// Adds an input parameter with a given type and value
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dbType"></param>
        /// <param name="value"></param>
        protected void AddInParameter(string name, SqlDbType dbType, object value)
        {
            this.AddParameter(SqlParameterHelper.CreateParameter(name, dbType, 0, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Default, value));
        }

        /// <summary>
        /// Adds an input parameter with a given type and value
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dbType"></param>
        /// <param name="value"></param>
        protected void AddInParameter(string name, CustomDbType dbType, object value)
        {
            this.AddParameter(OracleParameterHelper.CreateParameter(name, DBTypeConvertor.ToOracleDbType(dbType), 0, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Default, value));
        }

        /// <summary>
        /// Adds an input parameter with the ability to use ADO.NET's update method
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dbType"></param>
        /// <param name="sourceColumn"></param>
        /// <param name="sourceVersion"></param>
        protected void AddInParameter(string name, SqlDbType dbType, string sourceColumn, DataRowVersion sourceVersion)
        {
            this.AddParameter(SqlParameterHelper.CreateParameter(name, dbType, 0, ParameterDirection.Input, true, 0, 0, sourceColumn, sourceVersion, null));
        }

        /// <summary>
        /// Adds an input parameter with the ability to use ADO.NET's update method
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dbType"></param>
        /// <param name="sourceColumn"></param>
        /// <param name="sourceVersion"></param>
        protected void AddInParameter(string name, CustomDbType dbType, string sourceColumn, DataRowVersion sourceVersion)
        {
            this.AddParameter(OracleParameterHelper.CreateParameter(name, DBTypeConvertor.ToOracleDbType(dbType), 0, ParameterDirection.Input, true, 0, 0, sourceColumn, sourceVersion, null));
        }

        /// <summary>
        /// Adds an output parameter object to the slqcommand with an explicit size
        /// </summary>
        /// <param name="name">The name of the output variable</param>
        /// <param name="dbType">The output variables data type</param>
        /// <param name="size">the size of the variable</param>
        protected void AddOutParameter(string name, SqlDbType dbType, int size)
        {
            this.AddParameter(SqlParameterHelper.CreateParameter(name, dbType, size, ParameterDirection.Output, true, 0, 0, string.Empty, DataRowVersion.Default, DBNull.Value));
        }

        /// <summary>
        /// Adds an output parameter object to the slqcommand with an explicit size
        /// </summary>
        /// <param name="name">The name of the output variable</param>
        /// <param name="dbType">The output variables data type</param>
        /// <param name="size">the size of the variable</param>
        protected void AddOutParameter(string name, CustomDbType dbType, int size)
        {
            this.AddParameter(OracleParameterHelper.CreateParameter(name, DBTypeConvertor.ToOracleDbType(dbType), size, ParameterDirection.Output, true, 0, 0, string.Empty, DataRowVersion.Default, DBNull.Value));
        }

        /// <summary>
        /// Adds an output parameter object to the slqcommand
        /// </summary>
        /// <param name="name">The name of the output variable</param>
        /// <param name="dbType">The output variables data type</param>
        protected void AddOutParameter(string name, SqlDbType dbType)
        {
            this.AddOutParameter(name, dbType, 0, 0);
        }

        /// <summary>
        /// Add a parameter that requires precision and scale
        /// </summary>
        protected void AddOutParameter(string name, SqlDbType dbType, byte precision, byte scale)
        {
            SqlParameter param = SqlParameterHelper.CreateParameter(name, dbType, 0, ParameterDirection.Output, true, precision, scale, string.Empty, DataRowVersion.Default, DBNull.Value);
            this.AddParameter(param);
        }

        /// <summary>
        /// Adds an output parameter object to the slqcommand
        /// </summary>
        /// <param name="name">The name of the output variable</param>
        /// <param name="dbType">The output variables data type</param>
        protected void AddOutParameter(string name, CustomDbType dbType)
        {
            this.AddParameter(OracleParameterHelper.CreateParameter(name, DBTypeConvertor.ToOracleDbType(dbType), 0, ParameterDirection.Output, true, 0, 0, string.Empty, DataRowVersion.Default, DBNull.Value));
        }

        /// <summary>
        /// Adds an array of parameter value to the sql command
        /// </summary>
        /// <param name="values"></param>
        protected void AddParameterValues(params object[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                ((IDbDataParameter)Command.Parameters[i]).Value = values[i];
            }
        }

        /// <summary>
        /// Sets an index value in the parameters array to the value specified (should be used
        /// to set the input parameters for stored proceedures)
        /// </summary>
        /// <param name="index">0 based index in the command parameters array to set with the value</param>
        /// <param name="value">The parameter value to set</param>
        protected void SetParameterValue(int index, object value)
        {
            ((IDbDataParameter)Command.Parameters[index]).Value = value;
        }

        /// <summary>
        /// Gets the specified output parameter's (by name) value
        /// Used when procedures return multiple output variables
        /// </summary>
        /// <typeparam name="T">The type of the output variable's value</typeparam>
        /// <param name="name">The name of the output variable to fetch the value for</param>
        /// <returns></returns>
        protected T GetOutputParamValue<T>(string name)
        {
            int parameterRef = Command.Parameters.IndexOf(name);

            if ((parameterRef != -1) && (((IDbDataParameter)Command.Parameters[parameterRef]).Value != DBNull.Value))
            {
                return (T)(((IDbDataParameter)Command.Parameters[parameterRef]).Value);
            }
            return default(T);
        }

        /// <summary>
        /// Gets the stored proceedures return value
        /// </summary>
        /// <returns></returns>
        protected int GetReturnValue()
        {
            IDataParameter returnParameter = DBParameterHelper.GetReturnParam(this.Command.Parameters);
            if ((returnParameter == null) || (returnParameter.Value == DBNull.Value))
                return 0;
            else
                return (int)returnParameter.Value;
        }

        #endregion

        #region "Data Access Methods"
        /// <summary>
        /// Executes the current command object that will return the results of an xml Reader
        /// </summary>
        /// <returns></returns>
        protected XmlReader ExecuteXmlReader()
        {
            PrepareConnection();
            PrepareCommand();

            XmlReader xmlReader = ((SqlCommand)Command).ExecuteXmlReader();
            Command.Parameters.Clear();

            return xmlReader;
        }

        /// <summary>
        /// Executes the current command object that will return the results of an xml Reader
        /// </summary>
        /// <returns></returns>
        protected XmlReader ExecuteXmlReader(string commandText, CommandType commandType)
        {
            _commandText = commandText;
            _commandType = commandType;

            return ExecuteXmlReader();
        }

        /// <summary>
        /// Executes the current stored proceedure object that will return the results of an xml Reader
        /// </summary>
        /// <param name="parameterValues">params array of the parameters values to be executed with em, in the same order as the storedproceedure call requires</param>
        /// <returns></returns>
        protected XmlReader ExecuteXmlReader(string commandText, params object[] parameterValues)
        {
            _commandText = commandText;
            _commandType = CommandType.StoredProcedure;
            // if no parameters then don't bother with the helper or the copy
            // considering the for averaege stored procedure the caching saves about 1/3 of the time that
            // it take to execute the stored procedure, it's not worth it
            if (parameterValues != null && parameterValues.Length > 0)
            {
                IDataParameter[] cachedparms = DBHelperFactories.GetFactory(_providerName).CreateParameterCacheHelper().GetSpParameterSet(_connectionString, commandText);
                this.ClearAllParameters();
                this.AddParameters(cachedparms);
                this.AddParameterValues(parameterValues);
            }
            return ExecuteXmlReader(commandText, CommandType.StoredProcedure);
        }

        /// <summary>
        /// Executes the current command object that will not return any results
        /// </summary>
        /// <returns>returns the number of rows affected by the execution of the command</returns>
        protected int ExecuteNonQuery()
        {
            PrepareConnection();
            PrepareCommand();
            
            return Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Executes the current command object that will not return any results
        /// </summary>
        /// <returns>returns the number of rows affected by the execution of the command</returns>
        protected int ExecuteNonQuery(string commandText, CommandType commandType)
        {
            _commandText = commandText;
            _commandType = commandType;

            return ExecuteNonQuery();
        }

        /// <summary>
        /// Executes the current command object that will not return any results
        /// </summary>
        /// <param name="parameterValues">params array of the paramters values to be executed with em, in the same order as the storedproceedure call requires</param>
        /// <returns>returns the number of rows affected by the execution of the command</returns>
        protected int ExecuteNonQuery(string commandText, params object[] parameterValues)
        {
            _commandText = commandText;
            _commandType = CommandType.StoredProcedure;
            // if no parameters then don't bother with the helper or the copy
            // considering the for averaege stored procedure the caching saves about 1/3 of the time that
            // it take to execute the stored procedure, it's not worth it
            if (parameterValues != null && parameterValues.Length > 0)
            {
                IDataParameter[] cachedparms = DBHelperFactories.GetFactory(_providerName).CreateParameterCacheHelper().GetSpParameterSet(_connectionString, commandText);
                this.ClearAllParameters();
                this.AddParameters(cachedparms);
                this.AddParameterValues(parameterValues);
            }
            return ExecuteNonQuery(commandText, CommandType.StoredProcedure);
        }

        /// <summary>
        /// Executes the current command object that will not return any results
        /// </summary>
        /// <param name="parameters">paramters to be executed with em, '</param>
        /// <returns>returns the number of rows affected by the execution of the command</returns>
        protected int ExecuteNonQuery(string commandText, CommandType commandType, params IDataParameter[] parameters)
        {
            _commandText = commandText;
            _commandType = commandType;

            this.ClearAllParameters();
            this.AddParameters(parameters);

            return ExecuteNonQuery();
        }

        /// <summary>
        /// Executes the current command object that will return the results of a query in an IDataReader Reader
        /// </summary>
        /// <returns></returns>
        protected IDataReader ExecuteReader()
        {
            PrepareConnection();
            PrepareCommand();

            return Command.ExecuteReader(CommandBehavior.CloseConnection);
        }

        /// <summary>
        /// Executes the current command object that will return the results of a query in an IDataReader Reader
        /// </summary>
        /// <returns></returns>
        protected IDataReader ExecuteReader(string commandText, CommandType commandType)
        {
            _commandText = commandText;
            _commandType = commandType;

            return ExecuteReader();
        }

        /// <summary>
        /// Executes the current command object that will return the results of a query in an IDataReader Reader
        /// </summary>
        /// <returns></returns>
        protected IDataReader ExecuteReader(string commandText, params object[] parameterValues)
        {
            _commandText = commandText;
            _commandType = CommandType.StoredProcedure;
            // if no parameters then don't bother with the helper or the copy
            // considering the for averaege stored procedure the caching saves about 1/3 of the time that
            // it take to execute the stored procedure, it's not worth it
            if (parameterValues != null && parameterValues.Length > 0)
            {
                IDataParameter[] cachedparms = DBHelperFactories.GetFactory(_providerName).CreateParameterCacheHelper().GetSpParameterSet(_connectionString, commandText);
                this.ClearAllParameters();
                this.AddParameters(cachedparms);
                this.AddParameterValues(parameterValues);
            }
            return ExecuteReader();
        }

        protected List<T> ExecuteReader<T>(string commandText, CommandType cmdType, ORMInjection<T> ormInjection, params IDataParameter[] parameters)
            where T : new()
        {

            this.CommandText = commandText;
            this.CommandType = cmdType;

            this.ClearAllParameters();
            this.AddParameters(parameters);

            List<T> list = new List<T>();
            using (IDataReader dr = this.ExecuteReader())
            {
                while (dr.Read())
                {
                    T entity = new T();
                    ormInjection(dr, entity);
                    list.Add(entity);
                }
            }

            return list;
        }

        /// <summary>
        /// Retrieves a single entity of type T and performs an ORM injection into the return Type (Generic Method)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="commandText"></param>
        /// <param name="cmdType"></param>
        /// <param name="ormInjection"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected T ExecuteReaderSingleResult<T>(string commandText, CommandType cmdType, ORMInjection<T> ormInjection, params IDataParameter[] parameters)
           where T : new()
        {
            this.CommandText = commandText;
            this.CommandType = cmdType;

            this.ClearAllParameters();
            this.AddParameters(parameters);

            using (IDataReader dr = this.ExecuteReader())
            {
                if (dr.Read())
                {
                    T entity = new T();
                    ormInjection(dr, entity);
                    return entity;
                }
            }
            return default(T);
        }
        /// <summary>
        /// Executes the current command object that will return the single value in the form of the datatype specified
        /// </summary>
        /// <typeparam name="T">The datatype of the return value</typeparam>
        /// <returns>The value of the scaler operation</returns>
        protected T ExecuteScalar<T>()
        {
            PrepareConnection();
            PrepareCommand();

            // no row, or a null value, gives the type's default
            object value = Command.ExecuteScalar();
            T retVal = (value == null || Convert.IsDBNull(value)) ? default(T) : (T)value;
            Command.Parameters.Clear();
            return retVal;
        }
        /// <summary>
        /// Executes the current command object that will return the single value in the form of the
        /// datatype specified
        /// </summary>
        /// <param name="commandText">Hard coded text that can be executed against the database</param>
        /// <param name="commandType">Should or should not a store proceedure be used or a text query</param>
        /// <returns>The value of the scaler operation</returns>
        protected T ExecuteScalar<T>(string commandText, CommandType commandType)
        {
            _commandText = commandText;
            _commandType = commandType;

            return ExecuteScalar<T>();
        }

        /// <summary>
        /// Executes the current stored proceedure object that will return the single value in the form of
        /// the datatype specified
        /// </summary>
        /// <param name="parameterValues">params array of the parameters values to be executed with
        /// em, in the same order as the storedproceedure call requires</param>
        /// <returns>The value of the scaler operation</returns>
        protected T ExecuteScalar<T>(string commandText, params object[] parameterValues)
        {
            _commandText = commandText;
            _commandType = CommandType.StoredProcedure;
            // if no parameters then don't bother with the helper or the copy
            // considering the for averaege stored procedure the caching saves about 1/3 of the time that
            // it take to execute the stored procedure, it's not worth it
            if (parameterValues != null && parameterValues.Length > 0)
            {
                IDataParameter[] cachedparms = DBHelperFactories.GetFactory(_providerName).CreateParameterCacheHelper().GetSpParameterSet(_connectionString, commandText);
                this.ClearAllParameters();
                this.AddParameters(cachedparms);
                this.AddParameterValues(parameterValues);
            }
            return ExecuteScalar<T>();
        }

        protected T ExecuteScalar<T>(string commandText, CommandType commandType, params IDataParameter[] parameters)
        {
            _commandText = commandText;
            _commandType = commandType;

            this.ClearAllParameters();

            if (parameters != null && parameters.Length > 0)
                this.AddParameters(parameters);

            return this.ExecuteScalar<T>();
        }

        /// <summary>
        /// Executes the current command object and returns the results in a DataSet
        /// </summary>
        /// <returns></returns>
        protected DataSet ExecuteDataSet()
        {
            PrepareConnection();
            PrepareCommand();
            
            DbDataAdapter da = DbProviderFactories.GetFactory(_providerName).CreateDataAdapter();
            da.SelectCommand = (DbCommand)Command;

            DataSet dataSet = new DataSet();
            da.Fill(dataSet);

            ClearAllParameters();

            return dataSet;
        }

        /// <summary>
        /// Executes the current command object and fills the results into the given table of the DataSet
        /// </summary>
        /// <returns></returns>
        protected void ExecuteDataSet(DataSet dataSet, string tableName)
        {
            PrepareConnection();
            PrepareCommand();

            DbDataAdapter da = DbProviderFactories.GetFactory(_providerName).CreateDataAdapter();
            da.SelectCommand = (DbCommand)Command;
            da.Fill(dataSet, tableName);

            ClearAllParameters();
        }

        /// <summary>
        /// Executes the given command and returns the results in a DataSet
        /// </summary>
        /// <param name="commandText">Hard coded text that can be executed against the database</param>
        /// <param name="commandType">Should or should not a store proceedure be used or a text query</param>
        /// <returns></returns>
        protected DataSet ExecuteDataSet(string commandText, CommandType commandType)
        {
            _commandText = commandText;
            _commandType = commandType;
            
            return ExecuteDataSet();
        }

        /// <summary>
        /// Executes the specified stored procedure and returns a DataSet.
        /// </summary>
        /// <param name="parameterValues">params array of the parameters values to be executed with
        /// em, in the same order as the storedproceedure call requires</param>
        /// <returns></returns>
        protected DataSet ExecuteDataSet(string commandText, params object[] parameterValues)
        {
            _commandText = commandText;
            _commandType = CommandType.StoredProcedure;
            // if no parameters then don't bother with the helper or the copy
            // considering the for averaege stored procedure the caching saves about 1/3 of the time that
            // it take to execute the stored procedure, it's not worth it
            if (parameterValues != null && parameterValues.Length > 0)
            {
                IDataParameter[] cachedparms = DBHelperFactories.GetFactory(_providerName).CreateParameterCacheHelper().GetSpParameterSet(_connectionString, commandText);
                this.ClearAllParameters();
                this.AddParameters(cachedparms);
                this.AddParameterValues(parameterValues);
            }

            return ExecuteDataSet();
        }

        /// <summary>
        /// Executes the current command object of the specified type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="commandExecuteType">The type of operation to be performed</param>
        /// <returns></returns>
        [Obsolete]
        protected T Execute<T>(CommandExecuteType commandExecuteType)
        {
            switch (commandExecuteType)
            {
                case CommandExecuteType.NonQueryCommand:
                    return (T)(object)ExecuteNonQuery();

                case CommandExecuteType.ReaderCommand:
                    return (T)(object)ExecuteReader();

                case CommandExecuteType.DataSetCommand:
                    return (T)(object)ExecuteDataSet();
                default:
                    return ExecuteScalar<T>();
            }

        }
        #endregion

        #region "Data Type Conversion Helper Methods"
        protected DateTime FieldToDateTime(object fieldValue)
        {
            return GetFieldValue<DateTime>(fieldValue, DateTime.MinValue);
        }

        protected string FieldToString(object fieldValue)
        {
            return GetFieldValue<string>(fieldValue, string.Empty);
        }

        protected int FieldToInt(object fieldValue)
        {
            return GetFieldValue<int>(fieldValue, 0);
        }

        protected short FieldToShort(object fieldValue)
        {
            return GetFieldValue<short>(fieldValue, Int16.MinValue);
        }

        protected long FieldToLong(object fieldValue)
        {
            return GetFieldValue<long>(fieldValue, 0);
        }

        protected short FieldToInt16(object fieldValue)
        {
            return GetFieldValue<short>(fieldValue, Int16.MinValue);
        }

        protected decimal FieldToDecimal(object fieldValue)
        {
            return GetFieldValue<Decimal>(fieldValue, 0);
        }

        protected double FieldToDouble(object fieldValue)
        {
            return GetFieldValue<Double>(fieldValue, 0);
        }

        protected float FieldToFloat(object fieldValue)
        {
            if (fieldValue == null || Convert.IsDBNull(fieldValue))
                return 0;

            return Convert.ToSingle(fieldValue);
        }

        protected bool FieldToBool(object fieldValue)
        {
            return GetFieldValue<bool>(fieldValue, false);
        }

        protected string FieldToXml(object fieldValue)
        {
            string fieldString = string.Empty;
            if (Convert.IsDBNull(fieldValue) == false)
            {
                fieldString = fieldValue.ToString();
                if (fieldString.Length > 0)
                {
                    fieldString = fieldString.Replace("\n", "").Replace("\r", "").Replace("\t", "").Replace("\"", "'");
                    fieldString = fieldString.Replace("<?xml version='1.0' encoding='UTF-8' ?>", "");
                }
            }

            return fieldString;
        }

        protected char FieldToChar(object fieldValue)
        {
            if (fieldValue is string)
                return FieldToChar((string)fieldValue);
            return GetFieldValue<char>(fieldValue, ' ');
        }

        protected char FieldToChar(string fieldValue)
        {
            if (!string.IsNullOrEmpty(fieldValue))
                return GetFieldValue<char>(fieldValue[0], ' ');
            else
                return ' ';
        }

        protected byte FieldToByte(object fieldValue)
        {
            return GetFieldValue<byte>(fieldValue, 0);
        }
        #endregion

        #region "Data Type Helper Methods"
        protected bool IsNullableType(Type theType)
        {
            return (theType.IsGenericType && theType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)));
        }

        protected T GetFieldValue<T>(object value, T defaultValue)
        {
            if (value == null || Convert.IsDBNull(value))
            {
                return defaultValue;
            }
            else
            {
                return (T)value;
            }
        }

        protected T GetFieldValue<T>(object value)
        {
            if (value == null || Convert.IsDBNull(value))
            {
                return default(T);
            }
            else
            {
                return (T)value;
            }
        }
        #endregion

        #region "List Formatting"

        protected string PascalFormat(string stringToFormat)
        {
            if (!string.IsNullOrEmpty(stringToFormat))
            {
                string[] items = stringToFormat.Trim().Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                StringBuilder formattedItemString = new StringBuilder();
                for (int i = 0; i < items.GetUpperBound(0) + 1; i++)
                {
                    formattedItemString.Append(" " + items[i].Substring(0, 1).ToUpper() + items[i].Substring(1).ToLower());
                }
                return formattedItemString.ToString().TrimStart();
            }
            else
            {
                return string.Empty;
            }
            
        }
        #endregion

        #region "Concurrency Methods"
        /// <summary>
        /// This method checks the last time the system was processed and if it equals the
        /// passed or closing date the argument exception is thrown
        /// </summary>
        /// <param name="concurrencyEntity"></param>
        protected void CheckConcurrency(ConcurrencyBusinessEntityBase<int> concurrencyEntity)
        {
            if (concurrencyEntity.LastUpdate == default(DateTime))
            {
                throw new ArgumentOutOfRangeException("LastUpdate must be supplied");
            }

            if (string.IsNullOrEmpty(concurrencyEntity.TableName))
            {
                throw new ArgumentNullException("concurrencyEntity.TableName", "TableName must be supplied to perform a concurrency check.");
            }

            if (string.IsNullOrEmpty(concurrencyEntity.PrimaryKeyName))
            {
                throw new ArgumentNullException("concurrencyEntity.PrimaryKeyName", "PrimaryKeyName must be supplied to perform a concurrency check.");
            }

            DateTime lastProcessDte = GetLastProcessDateTime(concurrencyEntity);

            if (lastProcessDte > concurrencyEntity.LastUpdate)
            {
                throw new ConcurrencyException(ErrorMessages.ConcurrencyConflict);
            }

            concurrencyEntity.LastUpdate = new SqlDateTime(DateTime.Now).Value;

            UpdateLastProcessDateTime(concurrencyEntity);
        }

        /// <summary>
        /// Updates the lastupdated field in the database for the given table row. This is used with the
        /// ConcurrencyCheck to ensure that all users are working with the most up to date
        /// data in the system at any given time.
        /// </summary>
        /// <param name="concurrencyEntity"></param>
        private void UpdateLastProcessDateTime(ConcurrencyBusinessEntityBase<int> concurrencyEntity)
        {
            ClearAllParameters();
            CommandText = "spu_SetConcurrency";
            CommandType = CommandType.StoredProcedure;

            AddInParameter("@TableName", SqlDbType.VarChar, concurrencyEntity.TableName);
            AddInParameter("@PrimaryKeyName", SqlDbType.VarChar, concurrencyEntity.PrimaryKeyName);
            AddInParameter("@PrimaryKeyValue", SqlDbType.Int, concurrencyEntity.ID);
            AddInParameter("@ProcessDateTime", SqlDbType.DateTime, concurrencyEntity.LastUpdate);

            ExecuteNonQuery();
        }

        private DateTime GetLastProcessDateTime(ConcurrencyBusinessEntityBase<int> concurrencyEntity)
        {
            ClearAllParameters();
            CommandText = "sps_CheckConcurrency";
            CommandType = CommandType.StoredProcedure;
            AddInParameter("@TableName", SqlDbType.VarChar, concurrencyEntity.TableName);
            AddInParameter("@PrimaryKeyName", SqlDbType.VarChar, concurrencyEntity.PrimaryKeyName);
            AddInParameter("@PrimaryKeyValue", SqlDbType.Int, concurrencyEntity.ID);

            return ExecuteScalar<DateTime>();
        }
        #endregion

    }
}
