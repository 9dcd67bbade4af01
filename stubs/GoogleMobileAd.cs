// Stand-in for the Google Mobile Ads interstitial plugin (static class GoogleMobileAd). Not the real
// service: loading reports the interstitial loaded on a later frame; showing it prints a line.
using System;

public static class GoogleMobileAd
{
	public static event Action OnInterstitialLoaded;

	public static void Init()
	{
	}

	public static void LoadInterstitialAd()
	{
		UnityEngine.Engine.Later(() => {
			if(OnInterstitialLoaded != null)
			{
				OnInterstitialLoaded();
			}
		});
	}

	public static void ShowInterstitialAd()
	{
		UnityEngine.Debug.Log("GoogleMobileAd: the interstitial shows");
	}
}
