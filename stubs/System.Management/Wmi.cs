// Stand-in for WMI (System.Management) off Windows, where no WMI service runs. It holds only the
// members HwTest calls and answers their WQL from a plain-text repository file that describes one
// machine, re-read on every query. The file's path is the HWTEST_WMI_REPOSITORY environment
// variable, else wmi-repository.txt beside the program. Its format: one block per instance, a
// header "[namespace:Class]" (e.g. [root\cimv2:Win32_Processor]) followed by "Property=Value" lines;
// a value written {a,b} is a string array, any other value is text; lines starting with # are
// comments. A header with no Property=Value lines after it declares the class with no instances:
// its query answers an empty collection, as WMI does for a class the machine has none of (such as
// Win32_Battery on a desktop). Like WMI, a missing file, namespace or class throws a
// ManagementException.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementScope
    {
        internal readonly string Namespace;

        /// <summary>A path such as \\.\root\cimv2 names the namespace root\cimv2 on the machine.</summary>
        public ManagementScope(string path) { Namespace = Regex.Replace(path, @"^\\\\[^\\]*\\", ""); }

        public void Connect() { Repository.Read(Namespace); }
    }

    public class ObjectQuery
    {
        internal readonly string Text;
        public ObjectQuery(string query) { Text = query; }
    }

    public class EnumerationOptions
    {
        public TimeSpan Timeout { get; set; }
        public bool ReturnImmediately { get; set; }
    }

    public class ManagementObjectSearcher
    {
        private readonly ManagementScope _scope;
        private readonly ObjectQuery _query;
        public EnumerationOptions Options { get; set; }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            _scope = scope;
            _query = query;
            Options = new EnumerationOptions();
        }

        public ManagementObjectCollection Get() { return new ManagementObjectCollection(Repository.Query(_scope.Namespace, _query.Text)); }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _items;
        internal ManagementObjectCollection(List<ManagementObject> items) { _items = items; }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
        public void Dispose() { }
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A property the instance lacks reads as null.</summary>
        public object this[string propertyName]
        {
            get { object v; return Properties.TryGetValue(propertyName, out v) ? v : null; }
        }
    }

    public class ManagementObject : ManagementBaseObject { }

    internal static class Repository
    {
        private static readonly Regex Header = new Regex(@"^\[(.+):(\w+)\]$");
        private static readonly Regex Wql = new Regex(
            @"^\s*SELECT\s+(?<list>.+?)\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<prop>\w+)(\s*=\s*(?<literal>.+?)|\s+IS\s+NOT\s+NULL))?\s*$",
            RegexOptions.IgnoreCase);

        private static string FilePath()
        {
            string p = Environment.GetEnvironmentVariable("HWTEST_WMI_REPOSITORY");
            return string.IsNullOrEmpty(p) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi-repository.txt") : p;
        }

        /// <summary>The namespace's instances in file order, each with its class name; a class declared with no instances has a null one.</summary>
        internal static List<KeyValuePair<string, ManagementObject>> Read(string ns)
        {
            string path = FilePath();
            if (!File.Exists(path)) throw new ManagementException("WMI repository not found: " + path);
            var list = new List<KeyValuePair<string, ManagementObject>>();
            bool known = false;
            ManagementObject current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                Match h = Header.Match(line);
                if (h.Success)
                {
                    bool mine = string.Equals(h.Groups[1].Value, ns, StringComparison.OrdinalIgnoreCase);
                    known |= mine;
                    current = mine ? new ManagementObject() : null;
                    if (mine) list.Add(new KeyValuePair<string, ManagementObject>(h.Groups[2].Value, current));
                    continue;
                }
                int eq = line.IndexOf('=');
                if (current == null || eq <= 0) continue;
                string value = line.Substring(eq + 1).Trim();
                current.Properties[line.Substring(0, eq).Trim()] = value.StartsWith("{") && value.EndsWith("}")
                    ? (object)Array.ConvertAll(value.Substring(1, value.Length - 2).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), s => s.Trim())
                    : value;
            }
            if (!known) throw new ManagementException("Invalid namespace " + ns);
            return list.ConvertAll(i => i.Value.Properties.Count == 0 ? new KeyValuePair<string, ManagementObject>(i.Key, null) : i);
        }

        internal static List<ManagementObject> Query(string ns, string wql)
        {
            Match q = Wql.Match(wql);
            if (!q.Success) throw new ManagementException("Invalid query: " + wql);
            string cls = q.Groups["class"].Value, list = q.Groups["list"].Value.Trim();
            var all = Read(ns).FindAll(i => string.Equals(i.Key, cls, StringComparison.OrdinalIgnoreCase));
            if (all.Count == 0) throw new ManagementException("Invalid class " + cls);
            var result = new List<ManagementObject>();
            foreach (var i in all)
            {
                if (i.Value == null) continue;
                if (q.Groups["prop"].Success && !Matches(i.Value[q.Groups["prop"].Value], q.Groups["literal"], wql)) continue;
                if (list == "*") { result.Add(i.Value); continue; }
                // Only the selected properties come back.
                var o = new ManagementObject();
                foreach (string p in list.Split(','))
                    if (i.Value.Properties.ContainsKey(p.Trim())) o.Properties[p.Trim()] = i.Value[p.Trim()];
                result.Add(o);
            }
            return result;
        }

        /// <summary>
        /// WHERE Prop IS NOT NULL, or WHERE Prop = literal: a quoted string (with \ escapes,
        /// compared without case), TRUE/FALSE, or a number. A null never equals anything.
        /// </summary>
        private static bool Matches(object value, Group literal, string wql)
        {
            if (!literal.Success) return value != null;
            string v = value as string, l = literal.Value;
            if (v == null) return false;
            if (l.Length >= 2 && (l[0] == '\'' || l[0] == '"') && l[l.Length - 1] == l[0])
                return string.Equals(v, Regex.Replace(l.Substring(1, l.Length - 2), @"\\(.)", "$1"), StringComparison.OrdinalIgnoreCase);
            bool b, vb;
            if (bool.TryParse(l, out b)) return bool.TryParse(v, out vb) && vb == b;
            decimal d, vd;
            if (decimal.TryParse(l, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return decimal.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out vd) && vd == d;
            throw new ManagementException("Invalid query: " + wql);
        }
    }
}
