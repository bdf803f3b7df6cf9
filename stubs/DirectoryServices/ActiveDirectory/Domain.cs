/*
 * Domain lookup of the System.DirectoryServices stand-in (see DirectoryStore.cs): a domain is
 * found by its DNS name (test.local) or its first label (TEST) against the directory's root
 * entry, DC=test,DC=local.
 */
using System.Linq;

namespace System.DirectoryServices.ActiveDirectory
{
    public enum DirectoryContextType
    {
        Domain = 0
    }

    public class DirectoryContext
    {
        private readonly string _name;

        public DirectoryContext(DirectoryContextType contextType, string name)
        {
            _name = name;
        }

        internal string Name
        {
            get { return _name; }
        }
    }

    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        internal ActiveDirectoryObjectNotFoundException(string message) : base(message) { }
    }

    public class Domain
    {
        private readonly string _name;

        private Domain(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// This stub only compares the name with the stored root entry's DN and contacts no server,
        /// unlike the real class, which locates a domain controller.
        /// </summary>
        public static Domain GetDomain(DirectoryContext context)
        {
            StoredEntry root = DirectoryStore.Find(DirectoryStore.Load(), null);
            string dnsName = string.Join(".", root.Dn.Split(',').Select(part => part.Substring(part.IndexOf('=') + 1)));
            if (string.Equals(context.Name, dnsName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(context.Name, dnsName.Split('.')[0], StringComparison.OrdinalIgnoreCase))
                return new Domain(dnsName);
            throw new ActiveDirectoryObjectNotFoundException("The specified domain " + context.Name + " could not be contacted.");
        }
    }
}
