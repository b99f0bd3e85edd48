// Stand-in for WinRT's CoreApplication: its main view leads to the dispatcher of Windows.UI.Core.
using Windows.UI.Core;

namespace Windows.ApplicationModel.Core;

public static class CoreApplication {
    public static CoreApplicationView MainView { get; } = new();
}

public sealed class CoreApplicationView {
    public CoreWindow CoreWindow { get; } = new();
}
