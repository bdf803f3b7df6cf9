using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BRIMEBEX.BusinessEntity
{
    /// <summary>
    /// Base class for Simple Lookup Table Objects
    /// </summary>
    [Serializable]
    [DataContract]
    public class LookupBE<T>
    {
        public LookupBE()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public LookupBE(T id, string name)
        {
            _id = id;
            _name = name;
        }

        #region Data Member Declarations
        private T _id = default(T);
        private string _name;
        private string _description;
        private DateTime _lastUpdate;
        #endregion

        #region Properties
        /// <summary>
        /// ID primary key property.
        /// </summary>
        [DataMember]
        public T ID { get { return _id; } set { _id = value; } }
        /// <summary>
        /// Name property.
        /// </summary>
        [DataMember]
        public String Name { get { return _name; } set { _name = value; } }
        /// <summary>
        /// Description property.
        /// </summary>
        [DataMember]
        public String Description { get { return _description; } set { _description = value; } }
        /// <summary>
        /// LastUpdate property.
        /// </summary>
        [DataMember]
        public DateTime LastUpdate { get { return _lastUpdate; } set { _lastUpdate = value; } }
        #endregion

        #region Methods
        /// <summary>
        /// Clone a Clean LookupBE
        /// </summary>
        /// <returns></returns>
        public LookupBE<T> Clone()
        {
            return new LookupBE<T> { ID = ID, Name = Name };
        }

        /// <summary>
        /// Populate Properties from another LookupBE
        /// </summary>
        /// <returns></returns>
        public void PopulateFrom(LookupBE<T> x)
        {
            ID = x.ID;
            Name = x.Name;
        }
        #endregion
    }


    [Serializable]
    public class LookUpBECollection<T> : List<LookupBE<T>>
    {
        public void Add(T id, string name)
        {
            Add(new LookupBE<T>(id, name));
        }

        public void Insert(int index, T id, string name)
        {
            Insert(index, new LookupBE<T>(id, name));
        }
    }
}
