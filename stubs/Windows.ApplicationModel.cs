// Stand-in for WinRT's Package.Current: the running app's version is the entry assembly's.
using System.Reflection;

namespace Windows.ApplicationModel;

public sealed class Package {
    public static Package Current { get; } = new();

    /// <summary>
    /// The entry assembly's name stands in for the package id; its Version has Major, Minor and
    /// Build.
    /// </summary>
    public AssemblyName Id => Assembly.GetEntryAssembly()!.GetName();
}
