/*
 * Searches of the System.DirectoryServices stand-in (see DirectoryStore.cs): the whole subtree
 * under the search root, through the LDAP filters that BRIMEBEX builds (&, |, !, equality with
 * * wildcards and \xx escapes). As Active Directory does, objectCategory=user means the category
 * Person, and objectSid is compared by its S-1-... form.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;

namespace System.DirectoryServices
{
    public class DirectorySearcher : IDisposable
    {
        private readonly DirectoryEntry _searchRoot;
        private readonly string _filter;
        private readonly StringCollection _propertiesToLoad = new StringCollection();

        public DirectorySearcher(DirectoryEntry searchRoot, string filter)
        {
            _searchRoot = searchRoot;
            _filter = filter;
        }

        public StringCollection PropertiesToLoad
        {
            get { return _propertiesToLoad; }
        }

        /// <summary>
        /// PageSize is stored but never read, so every matching entry comes back in one pass, while
        /// the real searcher asks the server for pages of this size.
        /// </summary>
        public int PageSize { get; set; }

        public SearchResult FindOne()
        {
            return Search().FirstOrDefault();
        }

        public SearchResultCollection FindAll()
        {
            return new SearchResultCollection(Search().ToList());
        }

        public void Dispose()
        {
        }

        private IEnumerable<SearchResult> Search()
        {
            string baseDn = _searchRoot.Entry.Dn;
            int position = 0;
            Func<StoredEntry, bool> filter = Parse(_filter, ref position);
            return DirectoryStore.Load().Values
                .Where(e => string.Equals(e.Dn, baseDn, StringComparison.OrdinalIgnoreCase) || e.Dn.EndsWith("," + baseDn, StringComparison.OrdinalIgnoreCase))
                .Where(filter)
                .Select(e => new SearchResult("LDAP://" + _searchRoot.Server + "/" + e.Dn, e, _propertiesToLoad.Cast<string>().ToList()));
        }

        private static Func<StoredEntry, bool> Parse(string filter, ref int position)
        {
            if (filter[position] != '(')
                throw new ArgumentException("The search filter " + filter + " is invalid.");
            position++;
            char kind = filter[position];
            if (kind == '&' || kind == '|' || kind == '!')
            {
                position++;
                List<Func<StoredEntry, bool>> parts = new List<Func<StoredEntry, bool>>();
                while (filter[position] == '(')
                    parts.Add(Parse(filter, ref position));
                position++;
                if (kind == '&')
                    return e => parts.All(p => p(e));
                if (kind == '|')
                    return e => parts.Any(p => p(e));
                return e => !parts[0](e);
            }
            int end = filter.IndexOf(')', position);
            string item = filter.Substring(position, end - position);
            position = end + 1;
            int equals = item.IndexOf('=');
            // Only the text before the = is kept as the attribute, with any <, > or ~ cut off its
            // end, so >=, <= and ~= filters all test equality here, while LDAP compares the first
            // two by order and the last approximately.
            string attribute = item.Substring(0, equals).TrimEnd('<', '>', '~');
            string value = Regex.Replace(item.Substring(equals + 1), @"\\([0-9a-fA-F]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString());
            return e => Matches(e, attribute, value, item.Substring(equals + 1));
        }

        private static bool Matches(StoredEntry entry, string attribute, string value, string raw)
        {
            List<object> values = entry.Values(attribute);
            if (raw == "*")
                return values.Count > 0;
            string pattern = "^" + string.Join(".*", raw.Split('*').Select(part =>
                Regex.Escape(Regex.Replace(part, @"\\([0-9a-fA-F]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString())))) + "$";
            return values.Any(v =>
            {
                string text;
                if (v is byte[])
                {
                    // A binary value can match only under objectSid, and then only by its S-1-...
                    // form, so a filter written as \xx escaped bytes finds no binary value here,
                    // while a real directory compares those bytes with the stored ones.
                    if (!string.Equals(attribute, "objectSid", StringComparison.OrdinalIgnoreCase))
                        return false;
                    text = new SecurityIdentifier((byte[])v, 0).Value;
                }
                else if (string.Equals(attribute, "objectCategory", StringComparison.OrdinalIgnoreCase) && value.IndexOf('=') < 0)
                {
                    string category = ((string)v).Split(',')[0].Substring(3);
                    return string.Equals(category, value, StringComparison.OrdinalIgnoreCase)
                        || (string.Equals(value, "user", StringComparison.OrdinalIgnoreCase) && string.Equals(category, "Person", StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    text = Convert.ToString(v);
                }
                return Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            });
        }
    }

    public class SearchResult
    {
        private readonly string _path;
        private readonly ResultPropertyCollection _properties;

        internal SearchResult(string path, StoredEntry entry, List<string> propertiesToLoad)
        {
            _path = path;
            _properties = new ResultPropertyCollection();
            foreach (KeyValuePair<string, List<object>> attribute in entry.Attributes)
            {
                if (attribute.Value.Count > 0 && (propertiesToLoad.Count == 0 || propertiesToLoad.Contains(attribute.Key, StringComparer.OrdinalIgnoreCase)))
                    _properties.Add(attribute.Key, new ResultPropertyValueCollection(attribute.Value));
            }
            _properties.Add("adspath", new ResultPropertyValueCollection(new List<object> { path }));
        }

        public string Path
        {
            get { return _path; }
        }

        public ResultPropertyCollection Properties
        {
            get { return _properties; }
        }
    }

    public class ResultPropertyCollection
    {
        private readonly Dictionary<string, ResultPropertyValueCollection> _values =
            new Dictionary<string, ResultPropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

        internal void Add(string name, ResultPropertyValueCollection values)
        {
            _values[name] = values;
        }

        public ResultPropertyValueCollection this[string name]
        {
            get
            {
                ResultPropertyValueCollection values;
                return _values.TryGetValue(name, out values) ? values : new ResultPropertyValueCollection(new List<object>());
            }
        }

        public bool Contains(string propertyName)
        {
            return _values.ContainsKey(propertyName);
        }
    }

    public class ResultPropertyValueCollection : IEnumerable
    {
        private readonly List<object> _values;

        internal ResultPropertyValueCollection(List<object> values)
        {
            _values = new List<object>(values);
        }

        public object this[int index]
        {
            get { return _values[index]; }
        }

        public int Count
        {
            get { return _values.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _values.GetEnumerator();
        }
    }

    public class SearchResultCollection : IEnumerable, IDisposable
    {
        private readonly List<SearchResult> _results;

        internal SearchResultCollection(List<SearchResult> results)
        {
            _results = results;
        }

        public int Count
        {
            get { return _results.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _results.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
