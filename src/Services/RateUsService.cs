/*
 * Sets up the app's rating triggers on first use of Instance: a timer trigger plus event counters
 * for prints and conversions. Setup and all event reporting happen only when the three-month wait
 * since the last shown rating had passed at the moment the singleton was created; the app then
 * reports events through WasPrintAsync and WasConvertAsync, and the two counters are not chained,
 * so each fires on its own.
 */
using System;
using RateUs.RateUsTriggers;

namespace RateUs.Services;

public sealed class RateUsService {
    private const int CONVERT_TRIGGER_ID = 3;
    private const int MAX_CONVERT = 3;
    private const int MAX_PRINT = 2;

    private const int PRINT_TRIGGER_ID = 2;
    private const int TIME_TRIGGER_ID = 1;
    /// <summary>
    /// Passed as the target in seconds: 20000 seconds, reached after 2000 ticks of 10 seconds of
    /// focused time.
    /// </summary>
    private const int TIME_TRIGGER_TIME = 1000 * 20;
    private const int TRIGGER_CHECK_INTERVAL = 10;

    private static readonly Lazy<RateUsService> _instance = new(() => new RateUsService());

    public static RateUsService Instance => _instance.Value;
    /// <summary>
    /// Evaluated once when the singleton is created, and compared on the full timestamp, whereas
    /// RequestRateAsync compares only the date.
    /// </summary>
    private readonly bool _needTrigger = RateUsManager.Instance.LastShowDateRating.Value.AddMonths(RateUsManager.COUNT_OF_MONTHS_UNTIL_NEXT_SHOW_RATE_US) < DateTimeOffset.Now;

    private EventCounterTrigger _eventConvert;
    private EventCounterTrigger _eventPrint;

    private RateUsService() {
        if (_needTrigger) {
            // Clearing first leaves both registries empty, so AddTimerTrigger below cannot meet a
            // duplicate and throw.
            RateUsManager.Instance.DeleteTriggers();
            TimeTriggerInit();
            PrintTriggerInit();
            ConvertTriggerInit();
        }
    }

    public async void WasConvertAsync() {
        if (!_needTrigger)
            return;

        if (RateUsManager.Instance.HaveCounterTrigger(CONVERT_TRIGGER_ID) && _eventConvert != null)
            await _eventConvert.InvokeAsync();
    }

    public async void WasPrintAsync() {
        if (!_needTrigger)
            return;

        if (RateUsManager.Instance.HaveCounterTrigger(PRINT_TRIGGER_ID) && _eventPrint != null)
            await _eventPrint.InvokeAsync();
    }

    private void ConvertTriggerInit() {
        const string CONVERT_TRIGGER_NAME = "convert_trigger";
        var trigger = new RateUsEventCounterTrigger(CONVERT_TRIGGER_ID, CONVERT_TRIGGER_NAME, MAX_CONVERT);
        _eventConvert = trigger;
        // Reset zeroes the persisted count, so counts from earlier runs are discarded every time
        // the triggers are set up.
        trigger.Reset();
        RateUsManager.Instance.TryAddCounterTrigger(trigger);
    }

    private void PrintTriggerInit() {
        const string PRINT_TRIGGER_NAME = "print_trigger";
        var trigger = new RateUsEventCounterTrigger(PRINT_TRIGGER_ID, PRINT_TRIGGER_NAME, MAX_PRINT);
        _eventPrint = trigger;
        trigger.Reset();
        RateUsManager.Instance.TryAddCounterTrigger(trigger);
    }

    private void TimeTriggerInit() {
        const string TIME_TRIGGER_NAME = "main_trigger";
        var trigger = new RateUsEventTimerTrigger(TIME_TRIGGER_ID, TIME_TRIGGER_NAME, TIME_TRIGGER_TIME, TRIGGER_CHECK_INTERVAL);
        trigger.Reset();
        RateUsManager.Instance.AddTimerTrigger(trigger);
    }
}
