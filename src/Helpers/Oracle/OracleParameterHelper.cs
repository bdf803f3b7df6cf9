/*
 * Builds OracleClient parameters for the data helpers: a fully specified parameter from its parts,
 * or an Int32 return-value parameter. In a full parameter, null and the default DateTime go to the
 * database as null. The constructor is private, so SingletonInstance, which DBHelperFactories
 * hands out for System.Data.OracleClient, is the instance callers use.
 */
namespace BRIMEBEX.Helpers.Oracle
{
    using System;
    using System.Data;
    using System.Data.OracleClient;

    using BRIMEBEX.Helpers;

    sealed class OracleParameterHelper : DBParameterHelper
    {
        public static readonly OracleParameterHelper SingletonInstance = new OracleParameterHelper();

        private OracleParameterHelper()
        {
        }

        public static OracleParameter CreateParameter(string name, OracleType dbType,
            int size, ParameterDirection direction, bool nullable, byte precision,
            byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            OracleParameter param = new OracleParameter();

            param.ParameterName = name;
            param.OracleType    = dbType;
            param.Size          = size;
            param.Direction     = direction;
            param.IsNullable    = nullable;
            param.SourceColumn  = sourceColumn;
            param.SourceVersion = sourceVersion;
            param.Precision     = precision;
            param.Scale         = scale;

            // A DateTime? that has a value boxes as a plain DateTime, so it is caught here too;
            // any other value, DBNull included, is stored unchanged.
            if (value == null || (value is DateTime && (DateTime)value == DateTime.MinValue))
            {
                //set the param to DBNull.Value if the date is 01/01/0001 00:00 to allow for nullability
                param.Value = DBNull.Value;
            }
            else
            {
                param.Value = value;
            }

            return param;
        }

        /// <summary>
        /// Gives an Int32 parameter named ReturnParam with ReturnValue direction, to receive a
        /// stored procedure's return value.
        /// </summary>
        public override IDataParameter CreateReturnParameter()
        {
            OracleParameter param = new OracleParameter();

            param.ParameterName = "ReturnParam";
            param.OracleType = OracleType.Int32;
            param.Direction = ParameterDirection.ReturnValue;

            return param;
        }
    }
}
