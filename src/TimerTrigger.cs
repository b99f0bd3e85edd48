/*
 * Counts focused running time with a DispatcherTimer, adding the interval to a persisted counter
 * on each tick, and asks RateUsManager for a rating when the target is reached, after which the
 * timer stays stopped until restarted.
 */
using System;
using Microsoft.UI.Xaml;
using RateUs.Domain;
using RateUs.Infrastructure;

namespace RateUs;

public abstract class TimerTrigger : Enumeration {
    private readonly SettingsProperty<int> _secondsCounter;
    private readonly int _secondsInterval;
    private readonly int _targetSeconds;
    private readonly DispatcherTimer _timer;
    public bool WasTriggered { get; private set; }

    protected TimerTrigger(int id, string name, int targetSeconds, int secondsInterval = 10) : base(id, name) {
        _secondsCounter = new SettingsProperty<int>(name);
        _secondsInterval = secondsInterval;
        // Zeroes the persisted counter on every construction, discarding time from earlier runs.
        Reset();
        _targetSeconds = targetSeconds;
        _timer = new DispatcherTimer {
            Interval = TimeSpan.FromSeconds(secondsInterval)
        };
        _timer.Tick += TimerTickHandler;
        // The timer runs from construction, so the trigger must be registered in RateUsManager
        // within one interval, or the tick handler throws.
        _timer.Start();
    }

    public void Reset() {
        _secondsCounter.Value = 0;
        WasTriggered = false;
    }

    public void Start() => _timer.Start();
    public void Stop() => _timer.Stop();

    private async void TimerTickHandler(object sender, object e) {
        if (!RateUsManager.Instance.CheckRegisteredTrigger(this))
            throw new InvalidOperationException("Триггер не зарегистрирован в RateUsManager");
        _secondsCounter.Value += _secondsInterval;

        if (_secondsCounter.Value >= _targetSeconds) {
            // Reset clears WasTriggered, so it is set again afterwards; with target 20 and
            // interval 10, the second tick fires the request.
            Reset();
            Stop();
            WasTriggered = true;
            await RateUsManager.Instance.RequestRateAsync();
        }
    }
}
