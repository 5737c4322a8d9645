// Stand-in for the Firebase Realtime Database (Firebase.Database): one static in-memory tree; every task comes back completed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();
        public DatabaseReference RootReference { get { return new DatabaseReference(new string[0]); } }
        internal static object root;
    }

    public class DatabaseReference
    {
        readonly string[] path;

        internal DatabaseReference(string[] path)
        {
            this.path = path;
        }

        public string Key { get { return path.Length == 0 ? null : path[path.Length - 1]; } }

        public DatabaseReference Child(string childPath)
        {
            return new DatabaseReference(path.Concat(Split(childPath)).ToArray());
        }

        public Task SetValueAsync(object value)
        {
            FirebaseDatabase.root = SetAt(FirebaseDatabase.root, path, 0, Normalize(value));
            return Task.CompletedTask;
        }

        public Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            foreach (KeyValuePair<string, object> pair in update)
            {
                Child(pair.Key).SetValueAsync(pair.Value);
            }
            return Task.CompletedTask;
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            return Task.FromResult(new DataSnapshot(Key, Normalize(DataSnapshot.At(FirebaseDatabase.root, path))));
        }

        internal static string[] Split(string p)
        {
            return p.Split('/', StringSplitOptions.RemoveEmptyEntries);
        }

        static object SetAt(object node, string[] segs, int i, object value)
        {
            if (i == segs.Length)
            {
                return value;
            }
            Dictionary<string, object> dict = node as Dictionary<string, object> ?? new Dictionary<string, object>();
            dict.TryGetValue(segs[i], out object child);
            child = SetAt(child, segs, i + 1, value);
            if (child == null)
            {
                dict.Remove(segs[i]);
            }
            else
            {
                dict[segs[i]] = child;
            }
            return dict.Count == 0 ? null : dict;
        }

        // A deep copy with JSON's types: whole numbers long, other numbers double, lists keyed by index, empty nodes gone.
        static object Normalize(object v)
        {
            switch (v)
            {
                case null:
                case string _:
                case bool _:
                case long _:
                    return v;
                case int _: case short _: case byte _: case sbyte _: case ushort _: case uint _:
                    return Convert.ToInt64(v);
                case float _: case double _: case decimal _:
                    double d = Convert.ToDouble(v is float f ? (decimal)f : v);
                    return d == Math.Floor(d) && Math.Abs(d) < 9e15 ? (object)(long)d : d;
                case IDictionary map:
                    Dictionary<string, object> node = new Dictionary<string, object>();
                    foreach (DictionaryEntry e in map)
                    {
                        object value = Normalize(e.Value);
                        if (value != null)
                        {
                            node[e.Key.ToString()] = value;
                        }
                    }
                    return node.Count == 0 ? null : node;
                case IEnumerable list:
                    int index = 0;
                    Dictionary<string, object> items = new Dictionary<string, object>();
                    foreach (object item in list)
                    {
                        items[(index++).ToString()] = item;
                    }
                    return Normalize(items);
            }
            return v;
        }
    }

    public class DataSnapshot
    {
        public string Key { get; private set; }
        public object Value { get; private set; }

        internal DataSnapshot(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public bool Exists { get { return Value != null; } }

        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                if (!(Value is Dictionary<string, object> d))
                {
                    return new DataSnapshot[0];
                }
                // Children sort by ordinal string order, so key "10" comes before "2"; Firebase
                // orders keys that parse as integers first, numerically, and then the rest as
                // strings.
                return d.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => new DataSnapshot(p.Key, p.Value)).ToList();
            }
        }

        public DataSnapshot Child(string path)
        {
            string[] segs = DatabaseReference.Split(path);
            return new DataSnapshot(segs.Length == 0 ? Key : segs[segs.Length - 1], At(Value, segs));
        }

        internal static object At(object node, string[] segs)
        {
            foreach (string s in segs)
            {
                if (!(node is Dictionary<string, object> d) || !d.TryGetValue(s, out node))
                {
                    return null;
                }
            }
            return node;
        }
    }
}
