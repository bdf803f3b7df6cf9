/*
 * Translates between CustomDbType values and OracleType through a fixed table of eight pairs,
 * built once by the static constructor before first use. Both directions scan the same list and
 * return the first match. Each supported value appears once, so mappings are one-to-one and
 * round-trip: CustomDbType.Single becomes OracleType.Float, and Float maps back to Single. A value
 * with no entry, in either direction, raises ApplicationException rather than returning a default.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;

namespace BRIMEBEX.Helpers
{
    public sealed class DBTypeConvertor
    {
        /// <summary>
        /// One table row pairing a generic type with its Oracle counterpart.
        /// </summary>
        private struct DbTypeMapEntry
        {
            public CustomDbType DbType;
            public OracleType OracleType;

            //public constructor
            public DbTypeMapEntry(CustomDbType dbType, OracleType oracleType)
            {
                DbType = dbType;
                OracleType = oracleType;
            }
        }

        //private member
        private static List<DbTypeMapEntry> typeList = new List<DbTypeMapEntry>();

        //static constructor
        static DBTypeConvertor()
        {
            DbTypeMapEntry dbTypeMapEntry = new DbTypeMapEntry(CustomDbType.Double, OracleType.Double);
            typeList.Add(dbTypeMapEntry);

            dbTypeMapEntry = new DbTypeMapEntry(CustomDbType.Binary, OracleType.Blob);
            typeList.Add(dbTypeMapEntry);

            dbTypeMapEntry = new DbTypeMapEntry(CustomDbType.DateTime, OracleType.DateTime);
            typeList.Add(dbTypeMapEntry);

            dbTypeMapEntry = new DbTypeMapEntry(CustomDbType.Single, OracleType.Float);
            typeList.Add(dbTypeMapEntry);

            dbTypeMapEntry = new DbTypeMapEntry(CustomDbType.Int16, OracleType.Int16);
            typeList.Add(dbTypeMapEntry);

            dbTypeMapEntry = new DbTypeMapEntry(CustomDbType.Int32, OracleType.Int32);
            typeList.Add(dbTypeMapEntry);

            // String maps only to VarChar and Binary only to Blob, so OracleType.Char or Clob has
            // no entry and makes ToCustomDbType throw.
            dbTypeMapEntry = new DbTypeMapEntry(CustomDbType.String, OracleType.VarChar);
            typeList.Add(dbTypeMapEntry);

            dbTypeMapEntry = new DbTypeMapEntry(CustomDbType.Cursor, OracleType.Cursor);
            typeList.Add(dbTypeMapEntry);

        }

        //private constructor making sure no instance of the this class can be created
        private DBTypeConvertor()
        {
        }

        //public static methods
        public static CustomDbType ToCustomDbType(OracleType oracleType)
        {
            // Throws ApplicationException for an OracleType not in the table, such as
            // OracleType.Number.
            return Find(oracleType).DbType;
        }

        public static OracleType ToOracleDbType(CustomDbType dbType)
        {
            return Find(dbType).OracleType;
        }

        //private static methods
        private static DbTypeMapEntry Find(CustomDbType dbType)
        {
            // Linear scan of the eight entries; control reaches the throw only when nothing
            // matches.
            foreach (DbTypeMapEntry entry in typeList)
            {
                if (entry.DbType == dbType)
                    return entry;
            }
            throw new ApplicationException("Referenced an unsupported CustomDbType");
        }
        private static DbTypeMapEntry Find(OracleType oracleType)
        {
            foreach (DbTypeMapEntry entry in typeList)
            {
                if (entry.OracleType == oracleType)
                    return entry;
            }
            throw new ApplicationException("Referenced an unsupported OracleType");
        }

    }
}
