/*
 * Provider-neutral parameter type names, plus a contract for creating a return-value
 * IDataParameter.
 */
using System;
using System.Data;


namespace BRIMEBEX.Helpers
{
    public enum CustomDbType
    {
        Double,
        Binary,
        DateTime,
        Single,
        Int16,
        Int32,
        String,
        Cursor
    }

    public interface IDBParameterHelper
    {
        IDataParameter CreateReturnParameter();
    }
}
