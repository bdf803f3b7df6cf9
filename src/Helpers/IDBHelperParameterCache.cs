/*
 * Contract for getting a stored procedure's parameters as IDataParameter arrays, by connection
 * string and procedure name, optionally including a return-value parameter.
 */
using System.Data;

namespace BRIMEBEX.Helpers
{
    public interface IDBHelperParameterCache
    {
        IDataParameter[] DiscoverSpParameterSet(string connectionString, string spName, bool includeReturnValueParameter);

        IDataParameter[] GetSpParameterSet(string connectionString, string spName, bool includeReturnValueParameter);

        IDataParameter[] GetSpParameterSet(string connectionString, string spName);
    }
}
