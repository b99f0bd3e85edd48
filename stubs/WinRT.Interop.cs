// Stand-in for CsWinRT's InitializeWithWindow: gives a Store dialog its owner window.
using Windows.Services.Store;

namespace WinRT.Interop;

public static class InitializeWithWindow {
    public static void Initialize(object target, nint hwnd) {
        if (target is StoreContext storeContext)
            storeContext.OwnerWindow = hwnd;
    }
}
