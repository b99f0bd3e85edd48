// Stand-in for WinRT's Store rate-and-review dialog: it asks its question on the console and reads
// the user's answer from standard input. It takes no payment and unlocks nothing.
using System;
using System.Threading.Tasks;

namespace Windows.Services.Store;

public enum StoreRateAndReviewStatus {
    Succeeded,
    CanceledByUser,
    NetworkError,
    Error
}

public sealed class StoreRateAndReviewResult {
    public StoreRateAndReviewStatus Status { get; }

    internal StoreRateAndReviewResult(StoreRateAndReviewStatus status) {
        Status = status;
    }
}

public sealed class StoreContext {
    /// <summary>
    /// Set through WinRT.Interop.InitializeWithWindow; a desktop app's dialog needs an owner window.
    /// </summary>
    internal nint OwnerWindow { get; set; }

    public static StoreContext GetDefault() => new();

    /// <summary>
    /// "y" is Succeeded; any other answer, or the end of input, is CanceledByUser.
    /// </summary>
    /// <exception cref="InvalidOperationException">When no owner window was given.</exception>
    public Task<StoreRateAndReviewResult> RequestRateAndReviewAppAsync() {
        if (OwnerWindow == 0)
            throw new InvalidOperationException("Invalid window handle: call InitializeWithWindow.Initialize first.");

        Console.Write("Do you like this app? Rate and review it in the Store (y/n): ");
        var answer = Console.ReadLine();
        var status = answer?.Trim() == "y" ? StoreRateAndReviewStatus.Succeeded : StoreRateAndReviewStatus.CanceledByUser;
        return Task.FromResult(new StoreRateAndReviewResult(status));
    }
}
