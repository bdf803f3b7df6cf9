/*
 * Part of the Oracle stand-in (see OracleConnection.cs): parameters, and the PostgreSQL type that
 * each OracleType stands for.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.OracleClient
{
    /// <summary>
    /// This stub declares only these eleven members. The real System.Data.OracleClient.OracleType
    /// has more, such as NVarChar and Raw, so such a value has no counterpart here.
    /// </summary>
    public enum OracleType
    {
        Blob, Char, Clob, Cursor, DateTime, Double, Float, Int16, Int32, Number, VarChar
    }

    /// <summary>The PostgreSQL type (by its pg_type name) and the .NET type of each OracleType.</summary>
    internal static class OracleTypes
    {
        private sealed class Entry
        {
            public OracleType OracleType;
            public string PostgresName;
            public NpgsqlDbType NpgsqlDbType;
            public Type ClrType;
        }

        private static readonly Entry[] Entries =
        {
            new Entry { OracleType = OracleType.VarChar, PostgresName = "varchar", NpgsqlDbType = NpgsqlDbType.Varchar, ClrType = typeof(string) },
            new Entry { OracleType = OracleType.Char, PostgresName = "bpchar", NpgsqlDbType = NpgsqlDbType.Char, ClrType = typeof(string) },
            new Entry { OracleType = OracleType.Clob, PostgresName = "text", NpgsqlDbType = NpgsqlDbType.Text, ClrType = typeof(string) },
            new Entry { OracleType = OracleType.Int32, PostgresName = "int4", NpgsqlDbType = NpgsqlDbType.Integer, ClrType = typeof(int) },
            new Entry { OracleType = OracleType.Int16, PostgresName = "int2", NpgsqlDbType = NpgsqlDbType.Smallint, ClrType = typeof(short) },
            new Entry { OracleType = OracleType.Number, PostgresName = "numeric", NpgsqlDbType = NpgsqlDbType.Numeric, ClrType = typeof(decimal) },
            new Entry { OracleType = OracleType.Double, PostgresName = "float8", NpgsqlDbType = NpgsqlDbType.Double, ClrType = typeof(double) },
            new Entry { OracleType = OracleType.Float, PostgresName = "float4", NpgsqlDbType = NpgsqlDbType.Real, ClrType = typeof(float) },
            new Entry { OracleType = OracleType.DateTime, PostgresName = "timestamp", NpgsqlDbType = NpgsqlDbType.Timestamp, ClrType = typeof(DateTime) },
            new Entry { OracleType = OracleType.Blob, PostgresName = "bytea", NpgsqlDbType = NpgsqlDbType.Bytea, ClrType = typeof(byte[]) },
            new Entry { OracleType = OracleType.Cursor, PostgresName = "refcursor", NpgsqlDbType = NpgsqlDbType.Refcursor, ClrType = typeof(object) },
        };

        private static Entry Find(OracleType oracleType)
        {
            return Array.Find(Entries, entry => entry.OracleType == oracleType);
        }

        public static NpgsqlDbType ToNpgsqlDbType(OracleType oracleType)
        {
            return Find(oracleType).NpgsqlDbType;
        }

        /// <summary>A value read from PostgreSQL, as the .NET type of the parameter's OracleType.</summary>
        public static object ToClrValue(OracleType oracleType, object value)
        {
            Type clrType = Find(oracleType).ClrType;
            if (value == DBNull.Value || clrType.IsInstanceOfType(value))
                return value;
            return Convert.ChangeType(value, clrType, CultureInfo.InvariantCulture);
        }

        public static OracleType FromPostgresName(string postgresName)
        {
            Entry entry = Array.Find(Entries, e => e.PostgresName == postgresName);
            if (entry == null)
                throw new NotSupportedException("No OracleType stands for the PostgreSQL type " + postgresName + ".");
            return entry.OracleType;
        }
    }

    public sealed class OracleParameter : DbParameter, ICloneable
    {
        private string _parameterName = "";
        private string _sourceColumn = "";

        public OracleParameter()
        {
            OracleType = OracleType.VarChar;
            Direction = ParameterDirection.Input;
            SourceVersion = DataRowVersion.Current;
            Value = DBNull.Value;
        }

        public OracleType OracleType { get; set; }

        /// <summary>
        /// Here DbType is a plain stored value that is not tied to OracleType, so setting one
        /// leaves the other as it was. In the real OracleParameter, setting either one sets the
        /// other to match.
        /// </summary>
        public override DbType DbType { get; set; }

        public override ParameterDirection Direction { get; set; }

        public override bool IsNullable { get; set; }

        public override string ParameterName
        {
            get { return _parameterName; }
            set { _parameterName = value ?? ""; }
        }

        public override byte Precision { get; set; }

        public override byte Scale { get; set; }

        public override int Size { get; set; }

        public override string SourceColumn
        {
            get { return _sourceColumn; }
            set { _sourceColumn = value ?? ""; }
        }

        public override bool SourceColumnNullMapping { get; set; }

        public override DataRowVersion SourceVersion { get; set; }

        public override object Value { get; set; }

        public override void ResetDbType()
        {
            OracleType = OracleType.VarChar;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>The name without Oracle's ':' marker.</summary>
        internal string BareName
        {
            get { return _parameterName.TrimStart(':'); }
        }

        internal NpgsqlParameter ToNpgsql(string name)
        {
            return new NpgsqlParameter(name, OracleTypes.ToNpgsqlDbType(OracleType)) { Value = Value ?? DBNull.Value };
        }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> _parameters = new List<OracleParameter>();

        public new OracleParameter this[int index]
        {
            get { return _parameters[index]; }
            set { _parameters[index] = value; }
        }

        public override int Count
        {
            get { return _parameters.Count; }
        }

        public override object SyncRoot
        {
            get { return ((ICollection)_parameters).SyncRoot; }
        }

        /// <summary>
        /// This stub only casts and appends the value. A null value is added as a null entry, and a
        /// parameter that another collection already holds is accepted. The real
        /// OracleParameterCollection throws ArgumentNullException for null and ArgumentException
        /// for a parameter that is already contained by another collection.
        /// </summary>
        public override int Add(object value)
        {
            _parameters.Add((OracleParameter)value);
            return _parameters.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
                Add(value);
        }

        public override void Clear()
        {
            _parameters.Clear();
        }

        public override bool Contains(object value)
        {
            return _parameters.Contains((OracleParameter)value);
        }

        public override bool Contains(string value)
        {
            return IndexOf(value) != -1;
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)_parameters).CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        public override int IndexOf(object value)
        {
            return _parameters.IndexOf((OracleParameter)value);
        }

        /// <summary>Oracle's names are not case-sensitive.</summary>
        public override int IndexOf(string parameterName)
        {
            return _parameters.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value)
        {
            _parameters.Insert(index, (OracleParameter)value);
        }

        public override void Remove(object value)
        {
            _parameters.Remove((OracleParameter)value);
        }

        public override void RemoveAt(int index)
        {
            _parameters.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            RemoveAt(IndexOf(parameterName));
        }

        protected override DbParameter GetParameter(int index)
        {
            return _parameters[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            return _parameters[IndexOf(parameterName)];
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            _parameters[index] = (OracleParameter)value;
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            _parameters[IndexOf(parameterName)] = (OracleParameter)value;
        }
    }
}
