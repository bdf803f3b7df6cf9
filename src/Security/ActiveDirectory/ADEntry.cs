/*
 * Holds one directory entry's category, SID, name, full name and description as plain settable
 * properties. The string fields start as empty strings rather than null. ADEntryCollection is a
 * List of these entries with no added members.
 */
using System.Collections.Generic;

namespace BRIMEBEX.Security.ActiveDirectory
{
    public class ADEntry
    {
        private Category _category;
        public  Category ObjectCategory
        {
            get { return _category; }
            set { _category = value; }
        }

        private string _sid = string.Empty;
        public string SID
        {
            get { return _sid; }
            set { _sid = value; }
        }

        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _fullName = string.Empty;
        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        private string _description = string.Empty;
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public ADEntry()
        {
        }
    }

    public class ADEntryCollection : List<ADEntry>
    {
    }
}
