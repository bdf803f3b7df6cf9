/*
 * Abstract serializable base that extends BusinessEntityBase with a MasterID and an effective date
 * range, all marked as data-contract members so they are serialized along with the base entity's
 * data.
 */
using System;
using System.Runtime.Serialization;

namespace BRIMEBEX.BusinessEntity
{
    [Serializable, DataContract]
    public abstract class VersionedBusinessEntityBase : BusinessEntityBase, IVersionedBusinessEntity
    {
        #region Ctor

        protected VersionedBusinessEntityBase() : base() { }

        /// <summary>
        /// Passes id to the base constructor and stores masterID; both effective dates keep their
        /// defaults until set.
        /// </summary>
        protected VersionedBusinessEntityBase(int id, int masterID)
            : base(id)
        {
            _masterID = masterID;
        }

        #endregion

        #region Properties
        private int _masterID;
        private DateTime _effectiveFromDate;
        /// <summary>
        /// Nullable, unlike the from-date, so the range can be left without an end.
        /// </summary>
        private DateTime? _effectiveToDate;

        [DataMember]
        public int MasterID
        {
            get { return _masterID; }
            set { _masterID = value; }
        }

        [DataMember]
        public DateTime EffectiveFromDate
        {
            get { return _effectiveFromDate; }
            set { _effectiveFromDate = value; }
        }

        [DataMember]
        public DateTime? EffectiveToDate
        {
            get { return _effectiveToDate; }
            set { _effectiveToDate = value; }
        }
        #endregion
    }
}
