/*
 * Holds one directory group's details behind IGroupBE. SID and Name are set when the group is
 * built, and only code in this assembly can build one, since the constructor is internal. SID can
 * be reset only from inside the assembly, and Name has no setter. Display name, distinguished name
 * and description stay null until they are set.
 */
namespace BRIMEBEX.Security.ActiveDirectory
{
    using BRIMEBEX.Security.BusinessEntities;

    /// <summary>
    /// A simple class that holds a group's information
    /// </summary>
    public class Group : IGroupBE
    {
        private string _sid;
        private string _name;
        private string _displayName;
        private string _distinguishedName;
        private string _description;

        #region Getters and Setters

        public string SID
        {
            get
            {
                return this._sid;
            }
            internal set
            {
                this._sid = value;
            }
        }

        /// <summary>
        /// Read-only: a different name needs a new Group.
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public string DisplayName
        {
            get {return this._displayName;}
            set {this._displayName = value;}
        }

        public string DistinguishedName
        {
            get {return this._distinguishedName;}
            set {this._distinguishedName = value;}
        }

        public string Description
        {
            get {return this._description;}
            set {this._description = value;}
        }

        #endregion

        internal Group(string sid, string groupName)
        {
            this._sid = sid;
            this._name = groupName;
        }
    }
}
