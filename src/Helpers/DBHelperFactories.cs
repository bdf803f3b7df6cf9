/*
 * Hands out the parameter cache and parameter helper of a data provider, by its invariant name.
 */
using System;
using BRIMEBEX.Helpers.Oracle;
using BRIMEBEX.Helpers.Sql;

namespace BRIMEBEX.Helpers
{
    public static class DBHelperFactories
    {
        /// <summary>
        /// Matches the provider's invariant name exactly and case-sensitively; any other name, null
        /// included, falls to the default branch and throws ArgumentException.
        /// </summary>
        public static DBHelperFactory GetFactory(string providerName)
        {
            switch (providerName)
            {
                case "System.Data.SqlClient":
                    // Each call builds a new factory, but it wraps the provider's shared singleton
                    // cache and helper, so every caller for one provider gets the same instances.
                    return new DBHelperFactory(SqlHelperParameterCache.SingletonInstance, SqlParameterHelper.SingletonInstance);
                case "System.Data.OracleClient":
                    return new DBHelperFactory(OracleHelperParameterCache.SingletonInstance, OracleParameterHelper.SingletonInstance);
                default:
                    throw new ArgumentException("Unsupported data provider: " + providerName, "providerName");
            }
        }
    }

    public class DBHelperFactory
    {
        private IDBHelperParameterCache _parameterCache;
        private IDBParameterHelper _parameterHelper;

        internal DBHelperFactory(IDBHelperParameterCache parameterCache, IDBParameterHelper parameterHelper)
        {
            _parameterCache = parameterCache;
            _parameterHelper = parameterHelper;
        }

        /// <summary>
        /// Nothing is created here: it returns the instance passed to the constructor, the same one
        /// on every call, as CreateParameterHelper does.
        /// </summary>
        public IDBHelperParameterCache CreateParameterCacheHelper()
        {
            return _parameterCache;
        }

        public IDBParameterHelper CreateParameterHelper()
        {
            return _parameterHelper;
        }
    }
}
