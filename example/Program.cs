// Plays the host app's part: joins RateUs at start, then takes one command a line from standard input.
using System;
using Ads;
using Microsoft.UI.Xaml;
using RateUs;
using RateUs.Services;

const string COMMANDS = "Commands: print, convert, deactivate, activate, ad, ad-closed";

// Any non-zero handle stands for the main window here.
RateUsManager.Instance.AddPtr(1);
RateUsManager.Instance.SetRequestInterval();
var rateUsService = RateUsService.Instance;

string line;
while ((line = Console.ReadLine()) != null) {
    switch (line.Trim()) {
        case "print":
            rateUsService.WasPrintAsync();
            break;
        case "convert":
            rateUsService.WasConvertAsync();
            break;
        case "deactivate":
            RateUsManager.Instance.OnWindowFocusChange(null, new WindowActivatedEventArgs(WindowActivationState.Deactivated));
            break;
        case "activate":
            RateUsManager.Instance.OnWindowFocusChange(null, new WindowActivatedEventArgs(WindowActivationState.CodeActivated));
            break;
        case "ad":
            AdsManager.Instance.OpenAd();
            break;
        case "ad-closed":
            AdsManager.Instance.CloseAd();
            break;
        default:
            Console.WriteLine(COMMANDS);
            break;
    }
}
