using System;
using System.IO;
using System.Threading.Tasks;
using RateUs.RateUsTriggers;
using Xunit;

// RateUsManager and RateUsService are process-wide singletons over one settings store.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RateUs.Tests;

public sealed class RateUsTests {
    private const string QUESTION = "Rate and review";

    private readonly StringWriter _console = new();
    private static RateUsManager Manager => RateUsManager.Instance;

    /// <summary>
    /// Each test starts as a fresh install with an owner window, no triggers, and end of input as
    /// the answer to the Store dialog.
    /// </summary>
    public RateUsTests() {
        Manager.DeleteTriggers();
        Console.SetOut(_console);
        Answer("");
        Manager.AddPtr(1);
        Manager.LastShowDateRating.Delete();
        Manager.LastRatedAppVersion.Delete();
        Manager.SetRequestInterval();
    }

    /// <summary>
    /// How often the Store dialog has asked; timer ticks write from other threads.
    /// </summary>
    private int Questions {
        get {
            lock (Console.Out)
                return _console.ToString().Split(QUESTION).Length - 1;
        }
    }

    private static void Answer(string answers) => Console.SetIn(new StringReader(answers));

    [Fact]
    public async Task CounterTrigger_AsksOnItsTargetAndOnlyWhenRegistered() {
        var trigger = new RateUsEventCounterTrigger(40, "prints", 2);
        await Assert.ThrowsAsync<InvalidOperationException>(trigger.InvokeAsync);

        Assert.True(Manager.TryAddCounterTrigger(trigger));
        trigger.Reset();
        await trigger.InvokeAsync();
        Assert.Equal(0, Questions);
        await trigger.InvokeAsync();
        Assert.Equal(1, Questions);
    }
}
