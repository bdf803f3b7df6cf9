using System;
using System.Data;
using System.Data.SqlClient;

namespace BRIMEBEX.Helpers.Sql
{
    ///<summary>
    /// SqlHelperParameterCache provides functions to leverage a static cache of procedure parameters, and the
    /// ability to discover parameters for stored procedures at run-time.
    ///</summary>
    internal sealed class SqlHelperParameterCache : DBHelperParameterCache
    {
        #region Singleton Implementation
        // Singleton created only after Application started, that way
        // static constructor cannot bubble errors up to the caller
        public static readonly SqlHelperParameterCache SingletonInstance = new SqlHelperParameterCache();

        private SqlHelperParameterCache(){}
        #endregion Singleton Implementation
        
        /// <summary>
        /// Resolves at run time the appropriate set of SqlParameters for a stored procedure
        /// </summary>
        /// <param name="connectionString">A valid connection sting for a SqlConnection</param>
        /// <param name="spName">Aa valid stored procedure name</param>
        /// <param name="includeReturnValueParameter">Specifies whether to include a parameter for handling the return value of the stored procedure</param>
        /// <returns>An array of SqlParameters</returns>
        public override IDataParameter[] DiscoverSpParameterSet(string connectionString, string spName, bool includeReturnValueParameter)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(spName, connection))
                {
                    connection.Open();
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlCommandBuilder.DeriveParameters(cmd);
                    if (!includeReturnValueParameter)
                    {
                        cmd.Parameters.RemoveAt(0);
                    }

                    SqlParameter[] discoveredParameters = new SqlParameter[cmd.Parameters.Count];

                    cmd.Parameters.CopyTo(discoveredParameters, 0);

                    return discoveredParameters;
                }
            }
        }
    }
}
