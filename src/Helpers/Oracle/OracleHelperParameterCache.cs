using System.Data;
using System.Data.OracleClient;

namespace BRIMEBEX.Helpers.Oracle
{
    ///<summary>
    /// OracleHelperParameterCache provides functions to leverage a static cache of procedure parameters, and the
    /// ability to discover parameters for stored procedures at run-time.
    ///</summary>
    internal sealed class OracleHelperParameterCache : DBHelperParameterCache
    {
        public static readonly OracleHelperParameterCache SingletonInstance = new OracleHelperParameterCache();

        private OracleHelperParameterCache(){}

        /// <summary>
        /// Resolves at run time the appropriate set of OracleParameters for a stored procedure
        /// </summary>
        public override IDataParameter[] DiscoverSpParameterSet(string connectionString, string spName, bool includeReturnValueParameter)
        {
            using (OracleConnection connection = new OracleConnection(connectionString))
            {
                using (OracleCommand cmd = new OracleCommand(spName, connection))
                {
                    connection.Open();
                    cmd.CommandType = CommandType.StoredProcedure;

                    OracleCommandBuilder.DeriveParameters(cmd);
                    if (!includeReturnValueParameter && cmd.Parameters.Count > 0
                        && cmd.Parameters[0].Direction == ParameterDirection.ReturnValue)
                    {
                        cmd.Parameters.RemoveAt(0);
                    }

                    OracleParameter[] discoveredParameters = new OracleParameter[cmd.Parameters.Count];

                    cmd.Parameters.CopyTo(discoveredParameters, 0);

                    return discoveredParameters;
                }
            }
        }
    }
}
