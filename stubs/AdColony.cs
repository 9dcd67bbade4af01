// Stand-in for the AdColony ads SDK (namespace AdColony: Ads, AppOptions, AdOptions, InterstitialAd,
// Zone). Not the real service: configuration reports the zones, a request reports an ad ready, and
// showing an ad reports the reward granted (watched to the end). Every callback arrives on a later
// frame. The enums in src/AdColony/ are the game's own and are used as they are.
using System;
using System.Collections.Generic;

namespace AdColony
{
	public class AppOptions
	{
		public AdOrientationType AdOrientation;
	}

	public class AdOptions
	{
		public bool ShowPrePopup;
		public bool ShowPostPopup;
	}

	public class InterstitialAd
	{
		public string ZoneId;
		public bool Expired;
	}

	public class Zone
	{
	}

	public static class Ads
	{
		public static event Action<List<Zone>> OnConfigurationCompleted;
		public static event Action<InterstitialAd> OnRequestInterstitial;
		public static event Action<InterstitialAd> OnExpiring;
		public static event Action<string, bool, string, int> OnRewardGranted;

		public static void Configure(string appId, AppOptions appOptions, string[] zoneIds)
		{
			UnityEngine.Engine.Later(() => {
				if(OnConfigurationCompleted != null)
				{
					List<Zone> zones = new List<Zone>();
					for(int i = 0; i < zoneIds.Length; i++)
					{
						zones.Add(new Zone());
					}
					OnConfigurationCompleted(zones);
				}
			});
		}

		public static void RequestInterstitialAd(string zoneId, AdOptions adOptions)
		{
			UnityEngine.Engine.Later(() => {
				if(OnRequestInterstitial != null)
				{
					InterstitialAd ad = new InterstitialAd();
					ad.ZoneId = zoneId;
					OnRequestInterstitial(ad);
				}
			});
		}

		public static void ShowAd(InterstitialAd ad)
		{
			UnityEngine.Engine.Later(() => {
				if(OnRewardGranted != null)
				{
					OnRewardGranted(ad.ZoneId, true, "reward", 1);
				}
			});
		}
	}
}
