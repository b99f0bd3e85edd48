/*
 * Drives RateUs through its process-wide singletons: each test registers triggers, fires them, and
 * counts how often the Store dialog printed its prompt to the captured console. The constructor
 * resets triggers, stored dates and versions, so each test's own order of steps decides the
 * outcome. The dialog's answers come from a string that replaces standard input, so an empty
 * string makes it read end of input and cancel. Between two asks in one test, LastShowDateRating
 * is deleted so the earlier ask's date does not hold the later one back.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Ads;
using Microsoft.UI.Xaml;
using RateUs.Infrastructure;
using RateUs.RateUsTriggers;
using RateUs.Services;
using Xunit;

// RateUsManager and RateUsService are process-wide singletons over one settings store.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RateUs.Tests;

public sealed class RateUsTests {
    private const string QUESTION = "Rate and review";

    /// <summary>
    /// xUnit builds a new instance for each test, so each test counts prompts in its own writer.
    /// </summary>
    private readonly StringWriter _console = new();
    private static RateUsManager Manager => RateUsManager.Instance;

    /// <summary>
    /// Each test starts as a fresh install with an owner window, no triggers, and end of input as
    /// the answer to the Store dialog.
    /// </summary>
    public RateUsTests() {
        // Names such as "other_events" recur across tests, so triggers left registered would make
        // Counter's TryAddCounterTrigger fail.
        Manager.DeleteTriggers();
        // A test that failed while its ad showed must not block the next one.
        AdsManager.Instance.CloseAd();
        Console.SetOut(_console);
        // An empty reader makes the dialog read null, which it turns into CanceledByUser.
        Answer("");
        // The dialog throws on handle 0, so a non-zero handle is needed for it to ask at all.
        Manager.AddPtr(1);
        // The settings file outlives the process, so both values are removed before
        // SetRequestInterval to start as if nothing was ever asked or rated.
        Manager.LastShowDateRating.Delete();
        Manager.LastRatedAppVersion.Delete();
        Manager.SetRequestInterval();
    }

    /// <summary>
    /// How often the Store dialog has asked; timer ticks write from other threads.
    /// </summary>
    private int Questions {
        get {
            // Splitting on the prompt gives one more piece than there are prompts: two prompts
            // give three pieces, so the count is 2.
            lock (Console.Out)
                return _console.ToString().Split(QUESTION).Length - 1;
        }
    }

    private static void Answer(string answers) => Console.SetIn(new StringReader(answers));

    private static int Count(string triggerName) => new SettingsProperty<int>(triggerName).Value;

    private static RateUsEventCounterTrigger Counter(int id, string name, int target) {
        var trigger = new RateUsEventCounterTrigger(id, name, target);
        // Counts persist in settings, so a count left by an earlier run would change when the
        // target is reached.
        trigger.Reset();
        Assert.True(Manager.TryAddCounterTrigger(trigger));
        return trigger;
    }

    private static void Window(WindowActivationState state) => Manager.OnWindowFocusChange(null, new WindowActivatedEventArgs(state));

    [Fact]
    public void Registering_TakesPublicStaticFieldsAndRefusesTakenIdOrName() {
        Manager.RegisterEventCounterTriggers<SaveTriggers>();
        Assert.True(Manager.HaveCounterTrigger(SaveTriggers.Saved.Id));
        Assert.True(Manager.HaveCounterTrigger(SaveTriggers.Exported.Id));
        // A taken id with a new name, then a new id with a taken name: both must be refused.
        Assert.False(Manager.TryAddCounterTrigger(new RateUsEventCounterTrigger(SaveTriggers.Saved.Id, "other", 1)));
        Assert.False(Manager.TryAddCounterTrigger(new RateUsEventCounterTrigger(99, SaveTriggers.Saved.Name, 1)));

        var timer = new RateUsEventTimerTrigger(20, "usage_time", 100, 60);
        Assert.True(Manager.TryAddTimerTrigger(timer));
        var twin = new RateUsEventTimerTrigger(21, "usage_time", 100, 60);
        twin.Stop();
        // Where TryAddTimerTrigger returns false, AddTimerTrigger is expected to throw on a taken
        // name.
        Assert.Throws<InvalidOperationException>(() => Manager.AddTimerTrigger(twin));

        Manager.DeleteTriggers();
        Assert.False(Manager.HaveCounterTrigger(SaveTriggers.Saved.Id));
        Assert.False(Manager.CheckRegisteredTrigger(timer));
    }

    [Fact]
    public async Task CounterTrigger_AsksOnItsTargetAndOnlyWhenRegistered() {
        var trigger = new RateUsEventCounterTrigger(40, "prints", 2);
        // A trigger that was never registered refuses to fire.
        await Assert.ThrowsAsync<InvalidOperationException>(trigger.InvokeAsync);

        Assert.True(Manager.TryAddCounterTrigger(trigger));
        trigger.Reset();
        // Target 2: the first invoke only counts, the second reaches 2 and the dialog asks once.
        await trigger.InvokeAsync();
        Assert.Equal(0, Questions);
        await trigger.InvokeAsync();
        Assert.Equal(1, Questions);
    }

    [Fact]
    public async Task CounterChain_AsksOnlyWhenEveryLinkReachedItsTarget() {
        var first = Counter(41, "opened", 1);
        var second = Counter(42, "saved", 2);
        first.AddTrigger(second);

        // second reaches its target of 2 with no ask; only when first also reaches its target does
        // the dialog ask.
        await second.InvokeAsync();
        await second.InvokeAsync();
        Assert.Equal(0, Questions);
        await first.InvokeAsync();
        Assert.Equal(1, Questions);
    }

    [Fact]
    public async Task TimerTrigger_CountsOnlyActiveTimeWithoutAdsAndAsksOnce() {
        var trigger = new RateUsEventTimerTrigger(50, "active_time", 2);
        Manager.AddTimerTrigger(trigger);

        // Time spent deactivated, and then with an ad showing, must add nothing: 1.5 s of each
        // leaves the count at 0.
        Window(WindowActivationState.Deactivated);
        await Task.Delay(1500);
        Assert.Equal(0, Count("active_time"));

        AdsManager.Instance.OpenAd();
        Window(WindowActivationState.PointerActivated);
        await Task.Delay(1500);
        Assert.Equal(0, Count("active_time"));

        AdsManager.Instance.CloseAd();
        // The ask comes from a timer tick on a thread-pool thread, so this polls up to 4 s in 100
        // ms steps.
        for (var waited = 0; Questions == 0 && waited < 4000; waited += 100)
            await Task.Delay(100);
        Assert.Equal(1, Questions);

        // A further 1.5 s brings no second ask, and the stored count is expected back at 0.
        await Task.Delay(1500);
        Assert.Equal(1, Questions);
        Assert.Equal(0, Count("active_time"));
    }

    [Fact]
    public async Task ConditionalTrigger_AsksOnTargetValueAndDefersToAttachedCounter() {
        var conditional = new ConditionalEventTrigger<string>("format", "pdf");
        // Without an attached counter only the target value "pdf" asks; "png" asks nothing.
        await conditional.InvokeAsync("png");
        Assert.Equal(0, Questions);
        await conditional.InvokeAsync("pdf");
        Assert.Equal(1, Questions);

        Manager.LastShowDateRating.Delete();
        // With a counter of target 2 attached, the first "pdf" only counts and the second asks.
        conditional.AttachCounterTrigger(Counter(60, "pdf_exports", 2));
        await conditional.InvokeAsync("pdf");
        Assert.Equal(1, Questions);
        await conditional.InvokeAsync("pdf");
        Assert.Equal(2, Questions);
    }

    [Fact]
    public async Task Dialog_Rated_SavesVersionAndThisVersionAsksNoMore() {
        var trigger = Counter(70, "rated", 1);
        Answer("y\n");
        await trigger.InvokeAsync();
        Assert.Equal(1, Questions);
        var version = Windows.ApplicationModel.Package.Current.Id.Version;
        Assert.Equal($"{version.Major}.{version.Minor}.{version.Build}", Manager.LastRatedAppVersion.Value);

        Manager.LastShowDateRating.Delete();
        // Even with the date cleared, an already rated version asks nothing.
        await trigger.InvokeAsync();
        Assert.Equal(1, Questions);
    }

    [Fact]
    public async Task Dialog_Cancelled_ResetsEveryCountAndPausesThreeMonths() {
        var trigger = Counter(71, "cancelled", 1);
        var other = Counter(72, "other_events", 5);
        await other.InvokeAsync();
        await trigger.InvokeAsync();
        Assert.Equal(1, Questions);
        // Cancelling resets every counter, not only the one that asked: other had 1 of 5 and drops
        // to 0.
        Assert.Equal(0, Count("other_events"));

        // Two days short of three months since the last ask, so the pause still holds.
        Manager.LastShowDateRating.Value = DateTimeOffset.Now.AddMonths(-3).AddDays(2);
        await trigger.InvokeAsync();
        Assert.Equal(1, Questions);
    }

    [Fact]
    public async Task Dialog_WithoutOwnerWindow_ResetsCounts() {
        var trigger = Counter(73, "no_window", 1);
        var other = Counter(74, "other_events", 5);
        // Handle 0 makes the dialog throw; counts are still reset but no date is saved, so the
        // failure starts no pause.
        Manager.AddPtr(0);
        await other.InvokeAsync();
        await trigger.InvokeAsync();
        Assert.Equal(0, Count("other_events"));
        Assert.False(Manager.LastShowDateRating.Exists());
    }

    [Fact]
    public async Task SetRequestInterval_NewVersionMayAskAgain() {
        var trigger = Counter(75, "new_version", 1);
        Answer("y\n");
        await trigger.InvokeAsync();
        Manager.LastShowDateRating.Delete();

        // A different stored version followed by SetRequestInterval lets an already rated user be
        // asked again.
        Manager.LastRatedAppVersion.Value = "0.0.1";
        Manager.SetRequestInterval();
        await trigger.InvokeAsync();
        Assert.Equal(2, Questions);
    }

    [Fact]
    public async Task Ads_RequestWhileAdShows_IsAskedWhenAdCloses() {
        var trigger = Counter(80, "during_ad", 1);
        AdsManager.Instance.OpenAd();
        await trigger.InvokeAsync();
        Assert.Equal(0, Questions);
        // CloseAd raises its event synchronously, so the held ask has happened by the time it
        // returns.
        AdsManager.Instance.CloseAd();
        Assert.Equal(1, Questions);
    }

    [Fact]
    public void RateUsService_SecondPrintAndThirdConvertAsk() {
        var service = RateUsService.Instance;
        // These calls are not awaited; the checks right after hold only because the dialog and
        // dispatcher complete synchronously.
        service.WasPrintAsync();
        Assert.Equal(0, Questions);
        service.WasPrintAsync();
        Assert.Equal(1, Questions);

        Manager.LastShowDateRating.Delete();
        service.WasConvertAsync();
        service.WasConvertAsync();
        Assert.Equal(1, Questions);
        service.WasConvertAsync();
        Assert.Equal(2, Questions);
    }

    /// <summary>
    /// Counter triggers that an app registers as a set, through its public static fields.
    /// </summary>
    private sealed class SaveTriggers : EventCounterTrigger {
        public static readonly SaveTriggers Saved = new(31, "saved_files", 1);
        public static readonly SaveTriggers Exported = new(32, "exported_files", 1);

        /// <summary>
        /// With a private constructor, the static fields are the only instances.
        /// </summary>
        private SaveTriggers(int id, string name, int targetEventCount) : base(id, name, targetEventCount) { }
    }
}
