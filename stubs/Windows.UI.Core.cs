// Stand-in for WinRT's CoreWindow dispatcher: there is no UI thread here, so the handler runs at once.
using System;
using System.Threading.Tasks;

namespace Windows.UI.Core;

public enum CoreDispatcherPriority {
    Normal
}

public sealed class CoreWindow {
    public CoreDispatcher Dispatcher { get; } = new();
}

public sealed class CoreDispatcher {
    /// <summary>
    /// Runs the handler and returns a task that has completed once it has run.
    /// </summary>
    public Task RunAsync(CoreDispatcherPriority priority, Action agileCallback) {
        agileCallback();
        return Task.CompletedTask;
    }
}
