/*
 * SQL Server version of the parameter helper. One shared instance, made by the static constructor,
 * supplies the return-value parameter. The static CreateParameter builds a fully set SqlParameter
 * and turns null and DateTime.MinValue into DBNull.
 */
namespace BRIMEBEX.Helpers.Sql
{
	using System;
    using System.Data;
    using System.Data.SqlClient;

    using BRIMEBEX.Helpers;

    sealed class SqlParameterHelper : DBParameterHelper
    {
        public static readonly SqlParameterHelper SingletonInstance;

        /// <summary>
        /// Private, so SingletonInstance is the only instance.
        /// </summary>
        private SqlParameterHelper()
        {
        }

        static SqlParameterHelper()
        {
            SingletonInstance = new SqlParameterHelper();
        }

        public static SqlParameter CreateParameter(string name, SqlDbType dbType, 
            int size, ParameterDirection direction, bool nullable, byte precision, 
            byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
        {
			SqlParameter param = new SqlParameter();
			
			// Adds the '@' prefix if it is missing, so 'Id' and '@Id' give the same name.
			param.ParameterName = BuildParameterName(name);
			param.SqlDbType     = dbType;
			param.Size          = size;
			param.Direction     = direction;
			param.IsNullable    = nullable;
			param.SourceColumn  = sourceColumn;
			param.SourceVersion = sourceVersion;
			param.Precision     = precision;
			param.Scale         = scale;

			if (value == null)
			{
				param.Value = System.DBNull.Value;
			}
			else if (value is System.DateTime)
			{
				// DateTime.MinValue means no date and is sent as database NULL; any other date
				// passes through unchanged.
				if ((DateTime)value == System.DateTime.MinValue)
				{
					//set the param to DBNull.Value if the date is 01/01/0001 00:00to allow for nullability
					param.Value=System.DBNull.Value;
				}
				else
				{
					param.Value = value;
				}
				
			}
			else
			{
				param.Value = value == null ? System.DBNull.Value : value;
			}

			
			return param;
        }



		public override IDataParameter CreateReturnParameter()
		{
			SqlParameter param = new SqlParameter ();

            // Fixed name and Int type; HasAddedReturnParam and GetReturnParam find it by its
            // direction, not by this name.
            param.ParameterName = "@ReturnParam";
            param.SqlDbType = SqlDbType.Int;
            param.Direction = ParameterDirection.ReturnValue;
        
            return param;
		}
    }
}
