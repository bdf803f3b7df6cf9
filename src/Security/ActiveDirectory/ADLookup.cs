/*
 * Holds the encrypted LDAP path, user name and password for one directory lookup, and gives
 * decrypted forms only to this assembly. The Encrypted properties store and return values exactly
 * as set. Every read of a Decrypted property runs CryptographyHelper.Decrypt again.
 * ADLookupCollection groups these objects as a list, and DomainDictionary maps string keys to
 * IADLookup values.
 */
using System.Collections.Generic;
using BRIMEBEX.Security.BusinessEntities;
using BRIMEBEX.Security.Cryptography;

namespace BRIMEBEX.Security.ActiveDirectory
{    
    /// <summary>
    /// A class that defines certain ADLookup properties
    /// </summary>
    public class ADLookup : IADLookup
    {
        protected string _ldapPath;
        protected string _userName;
        protected string _password;
        
        /// <summary>
        /// Constructor that initializes the Local Variables to empty strings
        /// </summary>
        public ADLookup()
        {
            // The constructor calls Clear, so a new object starts in the same state that Clear
            // restores later.
            Clear();
        }

        public string EncryptedLDAPPath
        {
            get { return (_ldapPath); }
            set { _ldapPath = value; }
        }

        public string EncryptedUserName
        {
            get { return (_userName); }
            set { _userName = value; }
        }

        public string EncryptedPassword
        {
            get { return (_password); }
            set { _password = value; }
        }

        internal string DecryptedLDAPPath              // decrypt 'EncryptedLDAPPath' and return
        {
            // Nothing is cached: each read decrypts again, so a change to EncryptedLDAPPath shows
            // up at once.
            get { return (BRIMEBEX.Security.Cryptography.CryptographyHelper.Decrypt(_ldapPath)); }
        }

        internal string DecryptedUserName
        {
            get { return (BRIMEBEX.Security.Cryptography.CryptographyHelper.Decrypt(_userName)); }
        }

        internal string DecryptedPassword
        {
            get { return (BRIMEBEX.Security.Cryptography.CryptographyHelper.Decrypt(_password)); }
        }

        /// <summary>
        /// Clears the properties of the ADLookup object
        /// </summary>
        public void Clear()
        {
            // Resets only the three stored encrypted values, which are all the state this class
            // holds.
            _ldapPath = string.Empty;
            _userName = string.Empty;
            _password = string.Empty;
        }
    }

    /// <summary>
    /// A collection of the ADLookup objects
    /// </summary>
    public class ADLookupCollection: System.Collections.Generic.List<ADLookup>
    {
        public ADLookupCollection() { }
    }

    /// <summary>
    /// It is a collection of Key Value pair. The key is string type and the Value is an ADLookup object
    /// </summary>
    internal class DomainDictionary : System.Collections.Generic.Dictionary<string, IADLookup>
    {
        /// <summary>
        /// Values are typed as IADLookup, so entries do not have to be ADLookup instances.
        /// </summary>
        public DomainDictionary() { }
    }
}
