// Stand-in for WinRT's ApplicationData.Current.LocalSettings: the values live in a plain text file
// in the app's own folder, so they survive a restart as real local settings do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Windows.Foundation.Collections;

namespace Windows.Storage;

public sealed class ApplicationData {
    public static ApplicationData Current { get; } = new();

    public ApplicationDataContainer LocalSettings { get; } = new(Path.Combine(AppContext.BaseDirectory, "LocalSettings.txt"));
}

/// <summary>
/// One line a key: key, the value's type and the value, tab-separated. Read at first use, written
/// on each change; an int, bool, string or DateTimeOffset comes back as that same type.
/// </summary>
public sealed class ApplicationDataContainer : IPropertySet {
    private readonly string _path;
    private readonly object _lock = new();
    private Dictionary<string, object> _values;

    public IPropertySet Values => this;

    internal ApplicationDataContainer(string path) {
        _path = path;
    }

    public object this[string key] {
        set {
            lock (_lock) {
                Load()[key] = value;
                Save();
            }
        }
    }

    public bool ContainsKey(string key) {
        lock (_lock)
            return Load().ContainsKey(key);
    }

    public bool Remove(string key) {
        lock (_lock) {
            if (!Load().Remove(key))
                return false;
            Save();
            return true;
        }
    }

    public bool TryGetValue(string key, out object value) {
        lock (_lock)
            return Load().TryGetValue(key, out value);
    }

    private Dictionary<string, object> Load() {
        if (_values != null)
            return _values;

        _values = new Dictionary<string, object>();
        if (!File.Exists(_path))
            return _values;

        foreach (var fields in File.ReadAllLines(_path).Select(line => line.Split('\t', 3))) {
            var text = fields[2];
            _values[fields[0]] = fields[1] switch {
                nameof(Int32) => int.Parse(text, CultureInfo.InvariantCulture),
                nameof(Boolean) => bool.Parse(text),
                nameof(DateTimeOffset) => DateTimeOffset.Parse(text, CultureInfo.InvariantCulture),
                _ => text
            };
        }

        return _values;
    }

    private void Save() {
        var lines = _values.Select(pair => {
            var text = pair.Value is DateTimeOffset date
                ? date.ToString("o", CultureInfo.InvariantCulture)
                : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            return $"{pair.Key}\t{pair.Value.GetType().Name}\t{text}";
        });
        File.WriteAllLines(_path, lines);
    }
}
