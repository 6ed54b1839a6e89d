// Stands in for the Windows Phone SDK's IsolatedStorageSettings: the app's settings, saved as
// lines of key, type and value in .NET's isolated storage, and read back at the first use.
using System.Collections.Generic;
using System.Globalization;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName))
                return;
            using var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open));
            for (string line; (line = reader.ReadLine()) != null;)
            {
                var fields = line.Split('\t');
                // Values come back through Convert.ChangeType from their invariant text, so only
                // types Convert can parse survive a restart. The phone's settings serialize
                // objects instead.
                _values[fields[0]] = Convert.ChangeType(fields[2], Type.GetType(fields[1]), CultureInfo.InvariantCulture);
            }
        }

        public static IsolatedStorageSettings ApplicationSettings { get; } = new IsolatedStorageSettings();

        public bool TryGetValue<T>(string key, out T value)
        {
            var found = _values.TryGetValue(key, out var saved);
            value = found ? (T)saved : default;
            return found;
        }

        public bool Contains(string key) => _values.ContainsKey(key);
        public void Add(string key, object value) => _values.Add(key, value);
        public bool Remove(string key) => _values.Remove(key);

        public void Save()
        {
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            using var writer = new StreamWriter(store.CreateFile(FileName));
            foreach (var pair in _values)
                writer.WriteLine(pair.Key + "\t" + pair.Value.GetType() + "\t" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
        }
    }
}
