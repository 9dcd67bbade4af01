// Stand-in for the Google Mobile Ads interstitial plugin (static class GoogleMobileAd). Not the real
// service: loading reports the interstitial loaded five seconds later; showing it prints a line.
using System;

public static class GoogleMobileAd
{
	public static event Action OnInterstitialLoaded;

	public static void Init()
	{
	}

	// The interstitial takes five seconds of game time to load, as over a network.
	public static void LoadInterstitialAd()
	{
		After(250, () => {
			if(OnInterstitialLoaded != null)
			{
				OnInterstitialLoaded();
			}
		});
	}

	static void After(int frames, Action action)
	{
		UnityEngine.Engine.Later(() => {
			if(frames <= 1) action(); else After(frames - 1, action);
		});
	}

	public static void ShowInterstitialAd()
	{
		UnityEngine.Debug.Log("GoogleMobileAd: the interstitial shows");
	}
}
