/*
 * The directory entries, their properties and children, of the System.DirectoryServices stand-in
 * (see DirectoryStore.cs).
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.DirectoryServices
{
    [Flags]
    public enum AuthenticationTypes
    {
        None = 0,
        Secure = 1
    }

    public class DirectoryEntry : IDisposable
    {
        private readonly string _server;
        private readonly string _target;
        private readonly string _userName;
        private readonly string _password;
        private StoredEntry _entry;
        private bool _isNew;
        private bool _bound;

        /// <summary>
        /// The authentication type is ignored in this stub, while the real class uses it when
        /// binding.
        /// </summary>
        public DirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType)
        {
            string rest = path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? path.Substring(7) : path;
            int slash = rest.IndexOf('/');
            _server = slash < 0 ? rest : rest.Substring(0, slash);
            _target = slash < 0 ? null : rest.Substring(slash + 1);
            _userName = username;
            _password = password;
        }

        /// <summary>Wraps a member object that Invoke("Members") hands out.</summary>
        public DirectoryEntry(object adsObject)
        {
            DirectoryEntry other = (DirectoryEntry)adsObject;
            _server = other._server;
            _target = other._target;
            _userName = other._userName;
            _password = other._password;
        }

        private DirectoryEntry(DirectoryEntry parent, StoredEntry entry)
        {
            _server = parent._server;
            _target = entry.Dn;
            _userName = parent._userName;
            _password = parent._password;
            _entry = entry;
            _isNew = true;
        }

        /// <summary>The entry, bound on first use: the user name and password are checked then, as a directory checks them.</summary>
        internal StoredEntry Entry
        {
            get
            {
                if (!_bound)
                {
                    DirectoryStore.Authenticate(_userName, _password);
                    _bound = true;
                }
                if (_entry == null)
                {
                    _entry = DirectoryStore.Find(DirectoryStore.Load(), _target);
                    if (_entry == null)
                        throw new Runtime.InteropServices.COMException("There is no such object on the server.", unchecked((int)0x80072030));
                }
                return _entry;
            }
        }

        /// <summary>
        /// This stub returns the stored entry here, unlike the real class, which returns the bound
        /// ADSI COM object.
        /// </summary>
        public object NativeObject
        {
            get { return Entry; }
        }

        internal string Server
        {
            get { return _server; }
        }

        public string Path
        {
            get { return "LDAP://" + _server + (_target == null ? "" : "/" + _target); }
        }

        public string Name
        {
            get { return Entry.Dn.Split(',')[0]; }
        }

        public string SchemaClassName
        {
            get { return (string)Entry.Values("objectClass").Last(); }
        }

        public PropertyCollection Properties
        {
            get { return new PropertyCollection(Entry); }
        }

        public DirectoryEntries Children
        {
            get { return new DirectoryEntries(this); }
        }

        internal DirectoryEntry CreateChild(string name, string schemaClassName)
        {
            Dictionary<string, StoredEntry> entries = DirectoryStore.Load();
            string schemaClass = schemaClassName.ToLowerInvariant();
            StoredEntry domain = DirectoryStore.Find(entries, null);
            StoredEntry child = new StoredEntry { Dn = name + "," + Entry.Dn };
            child.Attributes["cn"] = new List<object> { child.RdnValue };
            child.Attributes["name"] = new List<object> { child.RdnValue };
            child.Attributes["distinguishedName"] = new List<object> { child.Dn };
            child.Attributes["objectClass"] = schemaClass == "user"
                ? new List<object> { "top", "person", "organizationalPerson", "user" }
                : new List<object> { "top", schemaClass };
            child.Attributes["objectCategory"] = new List<object> { "CN=" + (schemaClass == "user" ? "Person" : schemaClassName) + ",CN=Schema,CN=Configuration," + domain.Dn };
            child.Attributes["objectSid"] = new List<object> { DirectoryStore.NewSid(entries) };
            return new DirectoryEntry(this, child);
        }

        public void CommitChanges()
        {
            Dictionary<string, StoredEntry> entries = DirectoryStore.Load();
            if (!_isNew && !entries.ContainsKey(Entry.Dn))
                return;
            // a user created without flags is stored disabled, as a directory stores it
            if (_isNew && SchemaClassName == "user" && Entry.Values("userAccountControl").Count == 0)
                Entry.Attributes["userAccountControl"] = new List<object> { 546 };
            entries[Entry.Dn] = Entry;
            DirectoryStore.Save(entries);
            _isNew = false;
        }

        public void DeleteTree()
        {
            Dictionary<string, StoredEntry> entries = DirectoryStore.Load();
            foreach (string dn in entries.Keys.ToList())
            {
                if (string.Equals(dn, Entry.Dn, StringComparison.OrdinalIgnoreCase) || dn.EndsWith("," + Entry.Dn, StringComparison.OrdinalIgnoreCase))
                    entries.Remove(dn);
            }
            foreach (StoredEntry group in entries.Values)
                group.Values("member").RemoveAll(m => string.Equals((string)m, Entry.Dn, StringComparison.OrdinalIgnoreCase));
            DirectoryStore.Save(entries);
        }

        /// <summary>The directory methods BRIMEBEX calls: Add, Remove, Members and SetPassword.</summary>
        public object Invoke(string methodName, params object[] args)
        {
            Dictionary<string, StoredEntry> entries = DirectoryStore.Load();
            StoredEntry entry = DirectoryStore.Find(entries, Entry.Dn);
            switch (methodName)
            {
                case "Add":
                case "Remove":
                    string member = (string)args[0];
                    if (member.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase))
                        member = member.Substring(member.IndexOf('/', 7) + 1);
                    if (!entry.Attributes.ContainsKey("member"))
                        entry.Attributes["member"] = new List<object>();
                    entry.Attributes["member"].RemoveAll(m => string.Equals((string)m, member, StringComparison.OrdinalIgnoreCase));
                    if (methodName == "Add")
                        entry.Attributes["member"].Add(member);
                    break;
                case "Members":
                    return new MemberList(entry.Values("member").Select(m => DirectoryStore.Find(entries, (string)m))
                        .Where(m => m != null).Select(m => new DirectoryEntry(this, m) { _isNew = false }));
                case "SetPassword":
                    entry.Attributes["userPassword"] = new List<object> { args[0] };
                    break;
                default:
                    // Any other method name throws NotSupportedException in this stub, while the
                    // real class passes any name on to the ADSI object.
                    throw new NotSupportedException(methodName);
            }
            DirectoryStore.Save(entries);
            _entry = null;
            return null;
        }

        /// <summary>
        /// Close and Dispose do nothing in this stub, unlike the real class, which releases the
        /// bound directory object.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>The members object, which is not disposable, as a directory's is not.</summary>
        private class MemberList : List<DirectoryEntry>
        {
            public MemberList(IEnumerable<DirectoryEntry> members) : base(members) { }
        }
    }

    public class DirectoryEntries
    {
        private readonly DirectoryEntry _parent;

        internal DirectoryEntries(DirectoryEntry parent)
        {
            _parent = parent;
        }

        public DirectoryEntry Add(string name, string schemaClassName)
        {
            return _parent.CreateChild(name, schemaClassName);
        }
    }

    public class PropertyCollection
    {
        private readonly StoredEntry _entry;

        internal PropertyCollection(StoredEntry entry)
        {
            _entry = entry;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get { return new PropertyValueCollection(_entry, propertyName); }
        }

        public int Count
        {
            get { return _entry.Attributes.Count(a => a.Value.Count > 0); }
        }

        public bool Contains(string propertyName)
        {
            return _entry.Values(propertyName).Count > 0;
        }
    }

    public class PropertyValueCollection : IEnumerable
    {
        private readonly StoredEntry _entry;
        private readonly string _name;

        internal PropertyValueCollection(StoredEntry entry, string name)
        {
            _entry = entry;
            _name = name;
        }

        private List<object> Values
        {
            get
            {
                if (!_entry.Attributes.ContainsKey(_name))
                    _entry.Attributes[_name] = new List<object>();
                return _entry.Attributes[_name];
            }
        }

        private static object Stored(object value)
        {
            return value is Enum ? Convert.ToInt32(value) : value;
        }

        public object this[int index]
        {
            get { return Values[index]; }
            set { Values[index] = Stored(value); }
        }

        public int Count
        {
            get { return Values.Count; }
        }

        public object Value
        {
            get { return Values.Count == 0 ? null : Values.Count == 1 ? Values[0] : Values.ToArray(); }
            set
            {
                Values.Clear();
                if (value != null)
                    Values.Add(Stored(value));
            }
        }

        public int Add(object value)
        {
            Values.Add(Stored(value));
            return Values.Count - 1;
        }

        public IEnumerator GetEnumerator()
        {
            return Values.GetEnumerator();
        }
    }
}
