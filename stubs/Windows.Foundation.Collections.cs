// Stand-in for WinRT's IPropertySet: only the members that RateUs calls.
namespace Windows.Foundation.Collections;

public interface IPropertySet {
    object this[string key] { set; }

    bool ContainsKey(string key);

    bool Remove(string key);

    bool TryGetValue(string key, out object value);
}
