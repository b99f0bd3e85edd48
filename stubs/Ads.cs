// Stand-in for the host app's ad service, which is not part of RateUs: the host's side says when
// an ad opens and closes, and the two events tell RateUsManager.
using System;

namespace Ads;

public sealed class AdsManager {
    public static AdsManager Instance { get; } = new();

    public event EventHandler ShowingAds;
    public event EventHandler ShowingAdsCompleted;

    public void OpenAd() => ShowingAds?.Invoke(this, EventArgs.Empty);

    public void CloseAd() => ShowingAdsCompleted?.Invoke(this, EventArgs.Empty);
}
