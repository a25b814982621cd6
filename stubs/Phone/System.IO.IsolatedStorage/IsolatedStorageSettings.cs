// Stand-in for Silverlight's System.IO.IsolatedStorage.IsolatedStorageSettings (phone platform
// stand-in): the app's settings dictionary, read from the file "__ApplicationSettings" in the app's
// isolated store on first use and written back by Save (and on deactivation/closing, as on the phone).
// Each value is kept as JSON with its type's name.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace System.IO.IsolatedStorage
{
    public sealed partial class IsolatedStorageSettings : IEnumerable<KeyValuePair<string, object>>
    {
        const string FileName = "__ApplicationSettings";
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        static IsolatedStorageSettings applicationSettings;
        readonly Dictionary<string, object> settings = new Dictionary<string, object>();

        IsolatedStorageSettings() { }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null) { var s = new IsolatedStorageSettings(); s.Load(); applicationSettings = s; }
                return applicationSettings;
            }
        }

        public object this[string key]
        {
            get { return settings[key]; }
            set { settings[key] = value; }
        }

        public int Count { get { return settings.Count; } }
        public ICollection Keys { get { return settings.Keys; } }
        public ICollection Values { get { return settings.Values; } }

        public void Add(string key, object value) { settings.Add(key, value); }
        public bool Contains(string key) { return settings.ContainsKey(key); }
        public bool Remove(string key) { return settings.Remove(key); }
        public void Clear() { settings.Clear(); }

        public bool TryGetValue<T>(string key, out T value)
        {
            object v;
            if (!settings.TryGetValue(key, out v)) { value = default(T); return false; }
            value = (T)v;
            return true;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { return settings.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return settings.GetEnumerator(); }

        public void Save()
        {
            var list = new JsonArray();
            foreach (var kv in settings)
            {
                var o = new JsonObject { ["k"] = kv.Key };
                if (kv.Value != null)
                {
                    o["t"] = kv.Value.GetType().AssemblyQualifiedName;
                    // Values are stored as System.Text.Json nodes with fields included, where
                    // Silverlight's settings use DataContractSerializer, so a value comes back
                    // only as far as System.Text.Json can write and read its type.
                    o["v"] = JsonSerializer.SerializeToNode(kv.Value, kv.Value.GetType(), options);
                }
                list.Add(o);
            }
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.CreateFile(FileName))
            using (var w = new StreamWriter(stream)) w.Write(list.ToJsonString());
        }

        /// <summary>Saves the settings if the app has used them (the phone does this on deactivation and closing).</summary>
        internal static void SaveIfLoaded() { applicationSettings?.Save(); }

        void Load()
        {
            string text;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return;
                using (var r = new StreamReader(store.OpenFile(FileName, FileMode.Open, FileAccess.Read))) text = r.ReadToEnd();
            }
            foreach (JsonObject o in JsonNode.Parse(text).AsArray())
            {
                string key = (string)o["k"], typeName = (string)o["t"];
                if (typeName == null) { settings[key] = null; continue; }
                Type type = FindType(typeName);
                if (type != null) settings[key] = o["v"].Deserialize(type, options);
            }
        }

        static Type FindType(string assemblyQualifiedName)
        {
            return Type.GetType(assemblyQualifiedName) ?? AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(assemblyQualifiedName.Split(", ")[0])).FirstOrDefault(t => t != null);
        }
    }
}
