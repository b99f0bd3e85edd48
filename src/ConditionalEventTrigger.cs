/*
 * Turns a match against a fixed target value into a rating request, either directly through
 * RateUsManager or by counting the match on an attached EventCounterTrigger.
 */
using System;
using System.Threading.Tasks;

namespace RateUs;

public sealed class ConditionalEventTrigger<T> where T : IEquatable<T> {
    private readonly T _targetValue;
    private EventCounterTrigger _eventCounterTrigger;

    private string Name { get; }

    public ConditionalEventTrigger(string name, T targetValue) {
        Name = name;
        _targetValue = targetValue;
    }

    public void AttachCounterTrigger(EventCounterTrigger eventCounterTrigger) {
        _eventCounterTrigger = eventCounterTrigger;
    }

    public async Task InvokeAsync(T value) {
        if (_targetValue.Equals(value)) {
            if (_eventCounterTrigger == null)
                await RateUsManager.Instance.RequestRateAsync();
            else {
                // The attached trigger must be registered in RateUsManager, or its InvokeAsync
                // throws, and it only requests a rating once its count is reached.
                await _eventCounterTrigger.InvokeAsync();
            }
        }
    }
}
