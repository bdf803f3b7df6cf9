/*
 * Stand-in for the System.DirectoryServices assembly and the Active Directory behind it, which no
 * machine here has (Mono's own assembly cannot bind a <SID=...> path, nor invoke Add, Remove,
 * Members or SetPassword, nor find a domain). It holds only the types and members that BRIMEBEX
 * calls. The directory is a plain XML file, named by the appSetting "DirectoryStore": one <entry
 * dn="..."> each, holding its attributes as <attribute name="..." type="string|int|binary"> with
 * one <value> a value (binary ones in base64). Like a directory it keeps distinguishedName, name
 * and memberOf (from the groups' member lists) itself, gives new entries a SID under the domain's
 * own, and checks the user name and password of each bind, on an entry's first use, against the
 * users' userPassword.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Xml;

namespace System.DirectoryServices
{
    internal class StoredEntry
    {
        public string Dn;
        public Dictionary<string, List<object>> Attributes = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);

        public List<object> Values(string name)
        {
            List<object> values;
            return Attributes.TryGetValue(name, out values) ? values : new List<object>();
        }

        public string RdnValue
        {
            get { string rdn = Dn.Split(',')[0]; return rdn.Substring(rdn.IndexOf('=') + 1); }
        }
    }

    internal static class DirectoryStore
    {
        private static readonly string[] Computed = { "distinguishedName", "name", "memberOf" };
        private static readonly object Gate = new object();

        private static string FilePath
        {
            get
            {
                string path = ConfigurationManager.AppSettings["DirectoryStore"];
                if (string.IsNullOrEmpty(path))
                    throw new InvalidOperationException("The appSetting DirectoryStore names no directory file.");
                return Path.GetFullPath(path);
            }
        }

        public static Dictionary<string, StoredEntry> Load()
        {
            lock (Gate)
            {
                Dictionary<string, StoredEntry> entries = new Dictionary<string, StoredEntry>(StringComparer.OrdinalIgnoreCase);
                XmlDocument document = new XmlDocument();
                document.Load(FilePath);
                foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("entry"))
                {
                    StoredEntry entry = new StoredEntry { Dn = element.GetAttribute("dn") };
                    foreach (XmlElement attribute in element.GetElementsByTagName("attribute"))
                    {
                        string type = attribute.GetAttribute("type");
                        List<object> values = new List<object>();
                        foreach (XmlElement value in attribute.GetElementsByTagName("value"))
                        {
                            if (type == "binary")
                                values.Add(Convert.FromBase64String(value.InnerText));
                            else if (type == "int")
                                values.Add(int.Parse(value.InnerText));
                            else
                                values.Add(value.InnerText);
                        }
                        entry.Attributes[attribute.GetAttribute("name")] = values;
                    }
                    entries[entry.Dn] = entry;
                }
                foreach (StoredEntry entry in entries.Values)
                {
                    entry.Attributes["distinguishedName"] = new List<object> { entry.Dn };
                    entry.Attributes["name"] = new List<object> { entry.RdnValue };
                    entry.Attributes["memberOf"] = entries.Values
                        .Where(g => g.Values("member").Any(m => string.Equals((string)m, entry.Dn, StringComparison.OrdinalIgnoreCase)))
                        .Select(g => (object)g.Dn).ToList();
                }
                return entries;
            }
        }

        public static void Save(Dictionary<string, StoredEntry> entries)
        {
            lock (Gate)
            {
                XmlDocument document = new XmlDocument();
                XmlElement root = document.CreateElement("directory");
                document.AppendChild(root);
                foreach (StoredEntry entry in entries.Values)
                {
                    XmlElement element = document.CreateElement("entry");
                    element.SetAttribute("dn", entry.Dn);
                    root.AppendChild(element);
                    foreach (KeyValuePair<string, List<object>> attribute in entry.Attributes)
                    {
                        if (Computed.Contains(attribute.Key, StringComparer.OrdinalIgnoreCase) || attribute.Value.Count == 0)
                            continue;
                        XmlElement node = document.CreateElement("attribute");
                        node.SetAttribute("name", attribute.Key);
                        object first = attribute.Value[0];
                        node.SetAttribute("type", first is byte[] ? "binary" : first is int ? "int" : "string");
                        foreach (object value in attribute.Value)
                        {
                            XmlElement valueNode = document.CreateElement("value");
                            valueNode.InnerText = value is byte[] ? Convert.ToBase64String((byte[])value) : Convert.ToString(value);
                            node.AppendChild(valueNode);
                        }
                        element.AppendChild(node);
                    }
                }
                document.Save(FilePath);
            }
        }

        /// <summary>The entry a path names: LDAP://server, LDAP://server/dn or LDAP://server/&lt;SID=hex&gt;.</summary>
        public static StoredEntry Find(Dictionary<string, StoredEntry> entries, string target)
        {
            // With no target, the entry with the shortest DN is taken as the domain head, so the
            // file's domain object must have the shortest DN of all its entries.
            if (string.IsNullOrEmpty(target))
                return entries.Values.OrderBy(e => e.Dn.Length).FirstOrDefault();
            if (target.StartsWith("<SID=", StringComparison.OrdinalIgnoreCase))
            {
                string hex = target.Substring(5).TrimEnd('>');
                // Only the hex form is decoded here: a <SID=S-1-...> path, which Active Directory
                // also binds, fails in Convert.ToByte.
                byte[] sid = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
                return entries.Values.FirstOrDefault(e => e.Values("objectSid").Any(v => v is byte[] && ((byte[])v).SequenceEqual(sid)));
            }
            StoredEntry found;
            return entries.TryGetValue(target, out found) ? found : null;
        }

        /// <summary>Checks a bind: no user name binds anonymously.</summary>
        public static void Authenticate(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName))
                return;
            StoredEntry user = Load().Values.FirstOrDefault(e =>
                string.Equals(e.Dn, userName, StringComparison.OrdinalIgnoreCase)
                || e.Values("sAMAccountName").Concat(e.Values("userPrincipalName")).Any(v => string.Equals((string)v, userName, StringComparison.OrdinalIgnoreCase)));
            // The password is compared as plain text with the stored userPassword values, whereas
            // Active Directory keeps no readable password and checks the bind itself.
            if (user == null || !user.Values("userPassword").Contains(password ?? string.Empty))
                throw new Runtime.InteropServices.COMException("Logon failure: unknown user name or bad password.", unchecked((int)0x8007052E));
        }

        public static byte[] NewSid(Dictionary<string, StoredEntry> entries)
        {
            StoredEntry domain = Find(entries, null);
            SecurityIdentifier domainSid = new SecurityIdentifier((byte[])domain.Values("objectSid")[0], 0);
            // A new RID is one above the highest RID found under the domain SID, and at least
            // 1001, whereas Active Directory hands RIDs out from pools, so the RID of a removed
            // highest entry is given out again here.
            int rid = entries.Values.SelectMany(e => e.Values("objectSid")).OfType<byte[]>()
                .Select(b => new SecurityIdentifier(b, 0).Value)
                .Where(s => s.StartsWith(domainSid.Value + "-"))
                .Select(s => int.Parse(s.Substring(domainSid.Value.Length + 1)))
                .DefaultIfEmpty(1000).Max() + 1;
            SecurityIdentifier sid = new SecurityIdentifier(domainSid.Value + "-" + rid);
            byte[] binary = new byte[sid.BinaryLength];
            sid.GetBinaryForm(binary, 0);
            return binary;
        }
    }
}
