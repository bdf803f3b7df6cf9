using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;

namespace BRIMEBEX.Helpers
{
    /// <summary>
    /// DBHelperParameterCache provides functions to leverage a static cache of procedure parameters, and the
    /// ability to discover parameters for stored procedures at run-time.
    /// </summary>
    public abstract class DBHelperParameterCache : IDBHelperParameterCache
    {
        #region Private Methods, Properties, Fields

        // Parameters hashtable, deem as private, and protected by property
        private static Hashtable paramCache = Hashtable.Synchronized(new Hashtable());

        private static IDataParameter[] CloneParameters(IDataParameter[] originalParameters)
        {
            IDataParameter[] clonedParameters = new IDataParameter[originalParameters.Length];

            for (int i = 0, j = originalParameters.Length; i < j; i++)
                clonedParameters[i] = (IDataParameter)((ICloneable)originalParameters[i]).Clone();

            return clonedParameters;
        }

        #endregion Private Methods, Properties, Fields

        /// <summary>
        /// Add parameter array to the cache
        /// </summary>
        /// <param name="connectionString">A valid connection string for a SqlConnection</param>
        /// <param name="commandText">The stored procedure name or T-SQL command</param>
        /// <param name="commandParameters">An array of SqlParamters to be cached</param>
        public static void CacheParameterSet(string connectionString, string commandText, params IDataParameter[] commandParameters)
        {
            string hashKey = connectionString + ":" + commandText;

            paramCache[hashKey] = commandParameters;
        }
        public static IDataParameter[] GetCachedParameterSet(string connectionString, string commandText)
        {
            string hashKey = connectionString + ":" + commandText;

            IDataParameter[] cachedParameters = (IDataParameter[])paramCache[hashKey];

            if (cachedParameters == null)
                return null;
            else
                return CloneParameters(cachedParameters);
        }

        public virtual IDataParameter[] GetSpParameterSet(string connectionString, string spName)
        {
            return GetSpParameterSet(connectionString, spName, false);
        }

        public virtual IDataParameter[] GetSpParameterSet(string connectionString, string spName, bool includeReturnValueParameter)
        {
            string hashKey = connectionString + ":" + spName + (includeReturnValueParameter ? ":include ReturnValue Parameter" : "");

            IDataParameter[] cachedParameters = (IDataParameter[]) paramCache[hashKey];
            if (cachedParameters == null)
            {
                cachedParameters = DiscoverSpParameterSet(connectionString, spName, includeReturnValueParameter);
                paramCache[hashKey] = cachedParameters;
            }

            return CloneParameters(cachedParameters);
        }

        // abstract methods, provide provider specific contarcts which HAVE TO be implemented
        public abstract IDataParameter[] DiscoverSpParameterSet(string connectionString, string spName, bool includeReturnValueParameter);
    }
}
