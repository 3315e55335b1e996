// Stand-in for the ad network's SDK: an interstitial is loaded once the network is initialised,
// closes as soon as it is shown, and the times shown are counted. No ad server is reached.
using System;

public static class AdNetwork
{
    public static string appKey;
    public static int interstitialsShown;

    public static void Initialize(string key) => appKey = key;

    public static bool IsInterstitialReady() => appKey != null;

    public static void ShowInterstitial(Action onClosed)
    {
        interstitialsShown++;
        onClosed();
    }
}
