/*
 * Carries paging and sorting criteria for a search as a serializable data contract, plus
 * TotalRecordCount for the number of matching rows. SortOrder and SortedAscending share one string
 * field. The obsolete Desc and SortColumnNumber are stored separately and, like SortOrder, are not
 * data members.
 */
using System;
using System.Runtime.Serialization;

namespace BRIMEBEX.BusinessEntity
{
    [Serializable]
    [DataContract]
    public class SearchEntityBase
    {
        public SearchEntityBase()
        {

        }
        Nullable<int> _pageNumber;
        Nullable<int> _pageSize;
        string _sortExpression;
        string _sortOrder;
        int _sortColumnNumber;
        bool _desc;
        public int _totalRecordCount;

        [DataMember]
        public Nullable<int> PageNumber
        {
            get { return _pageNumber; }
            set { _pageNumber = value; }
        }

        /// <summary>
        /// Independent of SortedAscending; setting one never changes the other.
        /// </summary>
        [Obsolete("Use SortedAscending(true/false) instead.", false)]
        public bool Desc
        {
            get { return _desc; }
            set { _desc = value; }
        }

        [DataMember]
        public Nullable<int> PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        [DataMember]
        public int TotalRecordCount
        {
            get { return _totalRecordCount; }
            set { _totalRecordCount = value; }
        }

        [Obsolete("This was a heavily stupid implementation as it ties the DAL sorting logic to the UI! Heaven forbid someone changes the order of columns on the UI!!! Use SortExpression instead.", false)]
        public int SortColumnNumber
        {
            get { return _sortColumnNumber; }
            set { _sortColumnNumber = value; }
        }

        [DataMember]
        public string SortExpression
        {
            get { return _sortExpression; }
            set { _sortExpression = value; }
        }

        [Obsolete("This was a heavily stupid implementation as it ties the DAL sorting logic to the UI!!! Use SortedAscending(true/false) instead.", false)]
        public string SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        /// <summary>
        /// Only the exact text "Ascending" reads as true, so a new object (null order) or any other
        /// SortOrder value reports descending; setting it overwrites SortOrder with "Ascending" or
        /// "Descending".
        /// </summary>
        [DataMember]
        public bool SortedAscending
        {
            get { return _sortOrder == "Ascending"; }
            set { _sortOrder = value ? "Ascending" : "Descending"; }
        }
    }
}
