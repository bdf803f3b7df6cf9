/*
 * Models a directory user as an IUserBE. Identity values (SID, principal name and distinguished
 * name) can be set only inside the assembly, the user name only through the constructor, and
 * contact details, account state and application preferences are freely settable. Instances can be
 * created only within the assembly, through the internal constructor that fixes the SID and user
 * name. ADUserCollection adds case-insensitive searches over the list: an exact match on SID and
 * substring matches on first name, last name or domain, each returning a new list.
 */
using System;
using System.Collections.Generic;
using BRIMEBEX.Security.BusinessEntities;

namespace BRIMEBEX.Security.ActiveDirectory
{
    /// <summary>
    /// Summary description for ADUser.
    /// </summary>
    [Serializable]
    public class ADUser : IUserBE
    {
        protected int _id;
        protected string _sid;
        protected string _firstName;
        protected string _middleInitials;
        protected string _lastName;
        protected string _principalName;
        protected string _postalAddress;
        protected string _mailingAddress;
        protected string _residentialAddress;
        protected string _title;
        protected string _homePhone;
        protected string _officePhone;
        protected string _mobile;
        protected string _fax;
        protected string _email;
        protected string _url;
        protected string _userName;
        protected string _distinguishedName;
        protected bool _isAccountActive;
        protected string _domain;
        protected int _domainID;
        protected GroupCollection _groupCollection = null;
        protected bool _livePricing;
        protected int _pageSize;
        protected DateTime _percMoveFromDate;
        private int _traderID;
        protected int _messageBannerDelay;

        public virtual int ID
        {
            get 
            { 
                return _id;
            }
            set 
            { 
                _id = value;
            }
        }

        /// <summary>
        /// Only code in this assembly can change the SID after construction.
        /// </summary>
        public string SID
        {
            get 
            {
                return _sid;
            }
            internal set
            {
                _sid = value;
            }
        }

        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }

        /// <summary>
        /// Values longer than six characters throw ArgumentOutOfRangeException with the
        /// InitialsTooLong message. A null value throws NullReferenceException on Length.
        /// </summary>
        public string MiddleInitials
        {
            get { return _middleInitials; }
            set
            {
                if (value.Length > 6)
                    throw new ArgumentOutOfRangeException(ErrorMessages.InitialsTooLong);
                else 
                    _middleInitials = value;
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }

        /// <summary>
        /// Parts are joined with single spaces and a period after the initials: "Ann", "B" and
        /// "Cole" give "Ann B. Cole", and without initials the result is "Ann Cole". A null first
        /// or last name is concatenated as an empty string.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(this.MiddleInitials))
                {
                    return this.FirstName + " " + this.LastName;
                }
                else
                {
                    return this.FirstName + " " + this.MiddleInitials + ". " + this.LastName;
                }
            }
        }

        /// <summary>
        /// There is no setter, so only the constructor assigns this value.
        /// </summary>
        public string UserName //Currently uses sAMAccountName, but can change
        {
            get { return _userName; }
        }        

        public string PrincipalName //userPrincipalName
        {
            get { return _principalName; }
            internal set { _principalName = value; }
        }        

        public string PostalAddress
        {
            get { return _postalAddress; }
            set { _postalAddress = value; }
        }

        public string MailingAddress
        {
            get { return _mailingAddress; }
            set { _mailingAddress = value; }
        }

        public string ResidentialAddress
        {
            get { return _residentialAddress; }
            set { _residentialAddress = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string HomePhone
        {
            get { return _homePhone; }
            set { _homePhone = value; }
        }

        public string OfficePhone
        {
            get { return _officePhone; }
            set { _officePhone = value; }
        }

        public string Mobile
        {
            get { return _mobile; }
            set { _mobile = value; }
        }

        public string Fax
        {
            get { return _fax; }
            set { _fax = value; }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public string DistinguishedName //distinguishedName
        {
            get { return _distinguishedName; }
            internal set { _distinguishedName = value; }
        }

        public bool IsAccountActive // userflags not 514-Disabled
        {
            get { return _isAccountActive; }
            set { _isAccountActive = value; }
        }

        public string Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }

        public int DomainID
        {
            get { return _domainID; }
            set { _domainID = value; }
        }

        public bool LivePricing
        {
            get { return _livePricing; }
            set { _livePricing = value; }
        }

        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        public int TraderID
        {
            get { return _traderID; }
            set { _traderID = value; }
        }

        public int MessageBannerDelay
        {
            get { return _messageBannerDelay; }
            set { _messageBannerDelay = value; }
        }

        /// <summary>
        /// This is the only auto-property here, so it has no named backing field for derived
        /// classes to use.
        /// </summary>
        public int TickerRefreshRate { get; set; }

        /// <summary>
        /// It will return a DateTime value which contains Perentage Move From's date property
        /// </summary>
        public virtual DateTime PercentageMoveFromDate
        {
            get { return _percMoveFromDate; }
            set { _percMoveFromDate = value; }
        }

        /// <summary>
        /// Stays null until a caller assigns a collection; nothing in this class fills it.
        /// </summary>
        public GroupCollection GroupCollection
        {
            get
            {
                return _groupCollection;
            }
            set
            {
                _groupCollection = value;
            }
        }

        /// <summary>
        /// Sets only the SID and user name; every other field keeps its default until set.
        /// </summary>
        internal ADUser(string sid, string userName)
        {
            _sid = sid;
            _userName = userName;
        }
    }

    /// <summary>
    /// Summary description for ADUserCollection.
    /// </summary>
    /// 
    public class ADUserCollection : System.Collections.Generic.List<ADUser>
    {
        #region Methods

        public List<ADUser> FindBySID(string sid)
        {
            // Compares lowercased SIDs for exact equality. A user with a null SID, or a null
            // argument, throws NullReferenceException inside the predicate.
            return FindAll(delegate(ADUser user) { return user.SID.ToLower() == sid.ToLower(); });
        }

        public List<ADUser> FindByFirstName(string firstName)
        {
            // This is a substring match, so "ann" finds "Joanna". Users with a null first name are
            // skipped, but a null argument throws.
            return FindAll(delegate(ADUser user) { return user.FirstName != null && user.FirstName.ToLower().IndexOf(firstName.ToLower()) != -1; });
        }

        public List<ADUser> FindByLastName(string lastName)
        {
            // Works the same way as FindByFirstName, applied to the last name.
            return FindAll(delegate(ADUser user) { return user.LastName != null && user.LastName.ToLower().IndexOf(lastName.ToLower()) != -1; });
        }

        public List<ADUser> FindByDomain(string domainName)
        {
            // Works the same way on Domain, so a partial domain name matches every domain that
            // contains it.
            return FindAll(delegate(ADUser user) { return user.Domain != null && user.Domain.ToLower().IndexOf(domainName.ToLower()) != -1; });
        }
        #endregion
    }
}
