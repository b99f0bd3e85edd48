/*
 * Typed read and write access to one key in the app's local settings store, shared by every
 * instance built with the same key.
 */
using System.Collections.Generic;
using Windows.Foundation.Collections;
using Windows.Storage;

namespace RateUs.Infrastructure;

/// <summary>
/// Обертка над ApplicationData.Current.LocalSettings
/// </summary>
public sealed class SettingsProperty<T> {
    public T Value {
        get {
            // A missing key yields default(T), for example 0 for an int counter; a stored value of
            // another type makes the cast throw.
            if (!LocalSettings.TryGetValue(_key, out var value))
                return default;
            return (T)value;
        }
        set => LocalSettings[_key] = value;
    }

    private readonly string _key;

    private static IPropertySet LocalSettings => ApplicationData.Current.LocalSettings.Values;

    public SettingsProperty(string key) {
        _key = key;
    }

    public void Delete() {
        LocalSettings.Remove(_key);
    }

    /// <summary>
    /// Проверяет регистрирован ли ключ
    /// </summary>
    /// <returns>True - если да</returns>
    public bool Exists() => LocalSettings.ContainsKey(_key);
}
