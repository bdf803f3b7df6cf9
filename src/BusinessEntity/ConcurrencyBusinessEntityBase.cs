/*
 * Extends the generic business-entity base with two settable strings, a table name and a
 * primary-key name, plus an obsolete processing timestamp. The class is marked serializable so
 * that its fields take part in serialization.
 */
using System;

namespace BRIMEBEX.BusinessEntity
{
    [Serializable]
    public class ConcurrencyBusinessEntityBase<T> : GenericBusinessEntityBase<T>, IConcurrencyBusinessEntity<T>
    {
        private DateTime _processDateTime;

        /// <summary>
        /// Obsolete without the error flag, so callers still compile but get a warning.
        /// </summary>
        [Obsolete]
        public DateTime ProcessDateTime
        {
            get { return _processDateTime; }
            set { _processDateTime = value; }
        }

        private string _tableName;
        public string TableName
        {
            get
            {
                return _tableName;
            }
            set
            {
                _tableName = value;
            }
        }

        private string _primaryKeyName;
        public string PrimaryKeyName
        {
            get
            {
                return _primaryKeyName;
            }
            set
            {
                _primaryKeyName = value;
            }
        }
    }
}
