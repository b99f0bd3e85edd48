// Stand-in for the Windows App SDK's Microsoft.UI.Xaml: a timer that really ticks, and the window
// activation args that the host app raises.
using System;
using System.Threading;

namespace Microsoft.UI.Xaml;

public enum WindowActivationState {
    CodeActivated,
    Deactivated,
    PointerActivated
}

public sealed class WindowActivatedEventArgs {
    public WindowActivationState WindowActivationState { get; }

    public WindowActivatedEventArgs(WindowActivationState windowActivationState) {
        WindowActivationState = windowActivationState;
    }
}

/// <summary>
/// Raises Tick every Interval from Start until Stop, on a thread-pool thread.
/// </summary>
public sealed class DispatcherTimer {
    private readonly Timer _timer;

    public TimeSpan Interval { get; set; }

    public event EventHandler<object> Tick;

    public DispatcherTimer() {
        _timer = new Timer(_ => Tick?.Invoke(this, null));
    }

    public void Start() => _timer.Change(Interval, Interval);

    public void Stop() => _timer.Change(Timeout.Infinite, Timeout.Infinite);
}
