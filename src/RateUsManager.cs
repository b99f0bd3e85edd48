/*
 * Singleton that decides when to show the Store rate-and-review dialog. Event-count and timer
 * triggers sit in two registries keyed by Id; a firing trigger calls RequestRateAsync, which skips
 * the request after a successful rating, within three months of the last show, or while an ad is
 * showing, remembering a blocked attempt for the ad-completed handler to retry. RateAsync uses the
 * window handle from AddPtr, records the show date, and on anything but success resets every
 * trigger.
 */
using Ads;
using Microsoft.UI.Xaml;
using RateUs.Domain;
using RateUs.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.Services.Store;
using Windows.UI.Core;
using WinRT.Interop;

namespace RateUs;

public sealed class RateUsManager {
    /// <summary>
    /// RequestRateAsync waits this many calendar months after the last shown date; RateUsService
    /// uses the same value to decide whether to set up triggers.
    /// </summary>
    public const int COUNT_OF_MONTHS_UNTIL_NEXT_SHOW_RATE_US = 3;

    private static readonly Lazy<RateUsManager> _instance = new(() => new RateUsManager());

    public static RateUsManager Instance => _instance.Value;

    public readonly SettingsProperty<string> LastRatedAppVersion = new("LAST_RATED_APP_VERSION");
    public readonly SettingsProperty<DateTimeOffset> LastShowDateRating = new("LAST_SHOW_DATE_RATING");
    private readonly SettingsProperty<bool> _rateUsWasSucceeded = new("RATE_US_WAS_SUCCEEDED");

    /// <summary>
    /// Триггеры события
    /// </summary>
    private Dictionary<int, EventCounterTrigger> _eventCounterTriggers = new();

    /// <summary>
    /// Триггеры по времени
    /// </summary>
    private Dictionary<int, TimerTrigger> _timerTriggers = new();

    /// <summary>
    /// Owner window handle that RateAsync passes to the Store context; it is set through AddPtr.
    /// </summary>
    private nint _hwnd;
    /// <summary>
    /// Records whether the last request that passed the success and date checks was held back by an
    /// ad, so ShowingAdsCompletedHandler can retry it.
    /// </summary>
    private bool _isAttemptShowWasBlocked;
    /// <summary>
    /// True while an ad is showing; it blocks rating requests and keeps OnWindowFocusChange from
    /// resuming timers.
    /// </summary>
    private bool _isDisplayBlocked;
    private RateUsManager() {
        AdsManager.Instance.ShowingAds += ShowingAdsHandlerAsync;
        AdsManager.Instance.ShowingAdsCompleted += ShowingAdsCompletedHandler;
    }

    /// <summary>
    /// Добавляем hwnd
    /// </summary>
    public void AddPtr(nint ptr) {
        _hwnd = ptr;
    }

    /// <summary>
    /// Добавляет триггер по времени
    /// </summary>
    /// <exception cref="InvalidOperationException">Если триггер уже регистрирован.</exception>
    public void AddTimerTrigger(TimerTrigger trigger) {
        if (!TryAddTimerTrigger(trigger))
            throw new InvalidOperationException("Триггер с этим id или name уже добалвен.");
    }

    /// <summary>
    /// Проверяет зарегистрирован ли переданный триггер
    /// </summary>
    /// <param name="trigger">Триггер, который проверяем.</param>
    /// <returns>True - если зарегистрирован. False - если иначе.</returns>
    public bool CheckRegisteredTrigger(Enumeration trigger) =>
        _timerTriggers.ContainsKey(trigger.Id) || _eventCounterTriggers.ContainsKey(trigger.Id);

    /// <summary>
    /// Удаляет все триггеры
    /// </summary>
    public void DeleteTriggers() {
        // Timers are stopped before their registry is cleared: a timer left running would throw
        // from its tick handler once its trigger is no longer registered.
        _eventCounterTriggers.Clear();
        foreach (var timerTrigger in _timerTriggers.Values) {
            timerTrigger.Stop();
        }

        _timerTriggers.Clear();
    }

    /// <summary>
    /// Есть ли триггер по событию
    /// </summary>
    /// <param name="id">Id события</param>
    /// <returns>True, если регистрирован</returns>
    public bool HaveCounterTrigger(int id) {
        var trigger = _eventCounterTriggers.Values.FirstOrDefault(el => el.Id == id);
        return trigger != null;
    }

    /// <summary>
    /// Обработчик события фокуса окна
    /// </summary>
    public void OnWindowFocusChange(object sender, WindowActivatedEventArgs args) {
        // Losing focus pauses every timer so that only focused time counts; regaining it resumes
        // them unless an ad is showing.
        if (args.WindowActivationState == WindowActivationState.Deactivated) {
            StopTimerTriggers();
            return;
        }

        if (!_isDisplayBlocked) {
            ResumeTimerTriggers();
        }
    }

    public async Task RateAsync() {
        try {
            var storeContext = StoreContext.GetDefault();
            InitializeWithWindow.Initialize(storeContext, _hwnd);
            var storeRateAndReviewResult = await storeContext.RequestRateAndReviewAppAsync();

            // Once the dialog returns, the show date is saved whatever its status, so a declined
            // dialog also starts a new three-month wait.
            LastShowDateRating.Value = DateTimeOffset.Now;
            if (storeRateAndReviewResult.Status == StoreRateAndReviewStatus.Succeeded)
            {
                var version = Package.Current.Id.Version;
                var formattedVersion = $"{version.Major}.{version.Minor}.{version.Build}";
                // Stored as Major.Minor.Build, for example 1.4.2, so SetRequestInterval can detect
                // the next version; the revision part is ignored.
                LastRatedAppVersion.Value = formattedVersion;
                _rateUsWasSucceeded.Value = true;
            }
            else
            {
                // Any status other than Succeeded, and any exception caught below, sets all
                // counters and timers back to zero.
                ResetTriggers();
            }
        }
        catch {
            ResetTriggers();
        }
    }

    /// <summary>
    /// Регистрация триггеров по событию
    /// </summary>
    public RateUsManager RegisterEventCounterTriggers<T>() where T : EventCounterTrigger {
        // Replaces the whole registry with the public static fields declared on T instead of
        // merging; two fields with the same Id make ToDictionary throw.
        _eventCounterTriggers = Enumeration.GetAll<T>()
                                           .ToDictionary(k => k.Id, v => (EventCounterTrigger)v);
        return this;
    }

    /// <summary>
    /// Регистрация триггеров по времени
    /// </summary>
    public RateUsManager RegisterTimerTriggers<T>() where T : TimerTrigger {
        _timerTriggers = Enumeration.GetAll<T>()
                                    .ToDictionary(k => k.Id, v => (TimerTrigger)v);
        return this;
    }

    /// <summary>
    /// Продолжает работу таймеров
    /// </summary>
    public void ResumeTimerTriggers() {
        foreach (var timerTrigger in _timerTriggers.Values) {
            timerTrigger.Start();
        }
    }

    /// <summary>
    /// Проверяет и задает интервал запросов
    /// </summary>
    public RateUsManager SetRequestInterval() {
        var version = Package.Current.Id.Version;
        var formattedVersion = $"{version.Major}.{version.Minor}.{version.Build}";
        // A stored 1.4.2 against a running 1.5.0 clears the success flag, so rating may be
        // requested again for the new version.
        if (LastRatedAppVersion.Value != formattedVersion) {
            _rateUsWasSucceeded.Value = false;
        }

        return this;
    }

    /// <summary>
    /// Ставит на паузу таймеры
    /// </summary>
    public void StopTimerTriggers() {
        foreach (var timerTrigger in _timerTriggers.Values) {
            timerTrigger.Stop();
        }
    }

    /// <summary>
    /// Добавляет триггер по событию
    /// </summary>
    /// <returns>
    /// True - если триггер успешно зарегистрирован.<br/>
    /// False - если уже регистрирован.
    /// </returns>
    public bool TryAddCounterTrigger(EventCounterTrigger trigger) {
        // A trigger is rejected when either its Id or its Name is already used, since the Name is
        // also its settings key.
        var findTrigger = _eventCounterTriggers.Values
                                         .FirstOrDefault(el => el.Id == trigger.Id || el.Name == trigger.Name);
        if (findTrigger != null)
            return false;

        if (_eventCounterTriggers.ContainsKey(trigger.Id))
            return false;

        _eventCounterTriggers.Add(trigger.Id, trigger);
        return true;
    }

    /// <summary>
    /// Добавляет триггер по времени
    /// </summary>
    /// <returns>
    /// True - если триггер успешно зарегистрирован.<br/>
    /// False - если уже регистрирован.
    /// </returns>
    public bool TryAddTimerTrigger(TimerTrigger trigger) {
        var findTrigger = _timerTriggers.Values
                                         .FirstOrDefault(el => el.Id == trigger.Id || el.Name == trigger.Name);
        if (findTrigger != null)
            return false;

        if (_timerTriggers.ContainsKey(trigger.Id))
            return false;

        _timerTriggers.Add(trigger.Id, trigger);
        return true;
    }

    /// <summary>
    /// Запрашивает рейтинг если сработали триггера
    /// </summary>
    internal async Task RequestRateAsync() {
        if (_rateUsWasSucceeded.Value) return;

        // With the last show on 10 March, requests return early until 10 June, ignoring time of
        // day; an unset date reads as the minimum DateTimeOffset and never blocks.
        if (LastShowDateRating.Value.Date.AddMonths(COUNT_OF_MONTHS_UNTIL_NEXT_SHOW_RATE_US) > DateTimeOffset.Now)
            return;
        // Set on every request that passes the checks above, so a later unblocked request clears
        // an earlier remembered attempt.
        _isAttemptShowWasBlocked = _isDisplayBlocked;

        if (_isDisplayBlocked) {
            return;
        }
        await RateAsync();
    }

    /// <summary>
    /// Сбрасывает триггера
    /// </summary>
    internal void ResetTriggers() {
        foreach (var eventTrigger in _eventCounterTriggers.Values) {
            eventTrigger.Reset();
        }

        foreach (var timeTrigger in _timerTriggers.Values) {
            timeTrigger.Reset();
        }
    }

    /// <summary>
    /// Runs after an ad: unblocks display, retries a request that the ad held back, and restarts
    /// every timer, including any that fired and stopped themselves.
    /// </summary>
    private async void ShowingAdsCompletedHandler(object sender, EventArgs e) {
        _isDisplayBlocked = false;
        if (_isAttemptShowWasBlocked) {
            await RequestRateAsync();
        }

        ResumeTimerTriggers();
    }

    private async void ShowingAdsHandlerAsync(object sender, EventArgs e) {
        _isDisplayBlocked = true;
        // Stopping the timers is queued to the main view's dispatcher; the flag is set before this
        // too, so requests made before that work runs are already blocked.
        await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(
            CoreDispatcherPriority.Normal, 
            () => {
                _isDisplayBlocked = true;
                StopTimerTriggers();
            });
    }
}
