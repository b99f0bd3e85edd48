/*
 * Counts an event in persisted local settings and asks RateUsManager for a rating once the count
 * reaches its target; triggers linked with AddTrigger form a chain, and a request then needs every
 * trigger in it to have reached its own target.
 */
using System;
using System.Threading.Tasks;
using RateUs.Domain;
using RateUs.Infrastructure;

namespace RateUs;

public abstract class EventCounterTrigger : Enumeration {
    private readonly SettingsProperty<int> _eventCounter;
    private readonly int _targetEventCount;

    public bool WasTriggered { get; private set; }

    private bool Condition => _eventCounter.Value >= _targetEventCount;
    private EventCounterTrigger Next { get; set; }
    private EventCounterTrigger Prev { get; set; }

    protected EventCounterTrigger(int id, string name, int targetEventCount) : base(id, name) {
        _targetEventCount = targetEventCount;
        // Stored under the trigger name, so counts survive restarts and triggers with the same
        // name share one count.
        _eventCounter = new SettingsProperty<int>(name);
    }

    public EventCounterTrigger AddTrigger(EventCounterTrigger eventCounterTrigger) {
        Next = eventCounterTrigger;
        eventCounterTrigger.Prev = this;
        return eventCounterTrigger;
    }

    public async Task InvokeAsync() {
        if (!RateUsManager.Instance.CheckRegisteredTrigger(this))
            throw new InvalidOperationException("Триггер не зарегистрирован в RateUsManager");
        _eventCounter.Value++;
        if (GetAllCondition()) {
            WasTriggered = true;
            await RateUsManager.Instance.RequestRateAsync();
        }
    }

    public void Reset() {
        _eventCounter.Value = 0;
        WasTriggered = false;
    }

    /// <summary>
    /// Walks back through Prev and forward through Next: with A (target 2) linked to B (target 3),
    /// invoking B at counts 2 and 3 gives true, while A at count 1 makes it false.
    /// </summary>
    private bool GetAllCondition() => GetPrevCondition() && GetNextCondition();

    private bool GetNextCondition() => Condition && (Next == null || Next.GetNextCondition());

    private bool GetPrevCondition() => Condition && (Prev == null || Prev.GetPrevCondition());
}
