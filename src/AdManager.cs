/*
 * Runs rewarded video ads across Unity Ads, AdColony and Vungle, plus a Google Mobile interstitial
 * used as a house ad. Initialize must be called first: it finds or creates the one persistent
 * component, configures each network once, and wires their events. ShowAd stores a single shared
 * callback, tries Unity Ads, then AdColony and Vungle in random order, and returns whether any
 * network started an ad. Each network's completion or reward event reports the result through that
 * stored callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using AdColony;

public class AdManager : MonoBehaviour
{
	/// <summary>
	/// Set once by Initialize so later calls skip configuring the networks and subscribing handlers
	/// again.
	/// </summary>
	public static bool _initialized = false;
	private static AdManager _instance;
	/// <summary>
	/// Overwritten by every ShowAd call and invoked by whichever network reports a result, so only
	/// the most recent caller is told.
	/// </summary>
	private static AdCallback _adCallback;
	/// <summary>
	/// Latest AdColony interstitial delivered by the request event; null until the first request
	/// succeeds.
	/// </summary>
	private static InterstitialAd _adcolony = null;
	public static string _adcolonyID = "ADCOLONY_APP_ID";
	public static string _adcolonyZoneId = "ADCOLONY_ZONE_ID";
	public static string _vungleID = "VUNGLE_APP_ID";
	public static string[] _vunglePlacementID = new string[] {"VUNGLE_PLACEMENT_ID"};
	private AD_TYPE[] _type = new AD_TYPE[3];

	/// <summary>
	/// Together with _houseADLoaded, lets the show request and the load event arrive in either
	/// order.
	/// </summary>
	private static bool _showHouseAD = false;
	private static bool _houseADLoaded = false;

	private static int _adStep = -1;

	public void Awake()
	{
		// Keeps the component across scene loads so the static _instance stays usable and pause
		// events keep reaching Vungle.
		DontDestroyOnLoad(gameObject);
	}

	public static void Initialize()
	{
		// An existing component is reused before a new GameObject is created for it.
		if(_instance == null)
		{
			_instance = FindObjectOfType(typeof(AdManager)) as AdManager;

			if(_instance == null)
			{
				_instance = new GameObject("AdManager", typeof(AdManager)).GetComponent<AdManager>();
			}
		}

		// The instance lookup sits before this guard, so every call still ensures a component
		// exists.
		if(_initialized)
		{
			return;
		}

		_initialized = true;

		// In the Windows editor no network is configured; ShowAd on that platform reports success
		// at once.
		if(Application.platform == RuntimePlatform.WindowsEditor)
		{
			return;
		}
		InitAdColony();
		InitVungle();
		GoogleMobileAd.Init();
		// Subscribing before the load request keeps the handler in place whenever the load
		// completes.
		GoogleMobileAd.OnInterstitialLoaded += _instance.OnLoadHouseAd;
		GoogleMobileAd.LoadInterstitialAd();

		// Fills _type by system language: Korean gets UNITY, UNITY, ADCOLONY_VUNGLE; any other
		// gets UNITY, VUNGLE, ADCOLONY.
		switch(Application.systemLanguage)
		{
		case SystemLanguage.Korean:
			_instance._type[0] = AD_TYPE.UNITY;
			_instance._type[1] = AD_TYPE.UNITY;
			_instance._type[2] = AD_TYPE.ADCOLONY_VUNGLE;
			break;
		default:
			_instance._type[0] = AD_TYPE.UNITY;
			_instance._type[1] = AD_TYPE.VUNGLE;
			_instance._type[2] = AD_TYPE.ADCOLONY;
			break;
		}
	}

	public void OnLoadHouseAd()
	{
		// Unsubscribes on the first load, so the load event reaches this handler only once per session.
		GoogleMobileAd.OnInterstitialLoaded -= _instance.OnLoadHouseAd;
		_houseADLoaded = true;
		if(_showHouseAD)
		{
			// Clearing the request before showing keeps a later call from repeating it unless
			// ShowHouseAD asks again.
			_showHouseAD = false;
			GoogleMobileAd.ShowInterstitialAd();
		}
	}

	/// <summary>
	/// Records the request; the interstitial shows when the load event arrives, or at once if it
	/// has already loaded.
	/// </summary>
	public static void ShowHouseAD()
	{
		_showHouseAD = true;
		if(_houseADLoaded)
			_instance.OnLoadHouseAd();
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus)
		{
			Vungle.onPause();
		}
		else
		{
			Vungle.onResume();
		}
	}

	private static void InitAdColony()
	{
		AppOptions appOptions = new AppOptions();
		appOptions.AdOrientation = AdOrientationType.AdColonyOrientationAll;

		// A single zone is configured, and its ID is used for the first request.
		string[] zoneIds = new string[] { _adcolonyZoneId };
		AdColony.Ads.Configure(_adcolonyID, appOptions, zoneIds);

		AdColony.Ads.OnConfigurationCompleted += (List<Zone> zones) => {
			// A null or empty zone list means configuration failed, so no ad is requested.
			if(zones == null || zones.Count <= 0)
			{
				Debug.Log("Error : adcolony not init");
			}
			else
			{
				AdOptions adOption = new AdOptions();
				adOption.ShowPrePopup = false;
				adOption.ShowPostPopup = false;

				AdColony.Ads.RequestInterstitialAd(_adcolonyZoneId, adOption);
			}
		};
		// Each delivered ad replaces the stored one that ShowAdColony reads.
		AdColony.Ads.OnRequestInterstitial += (InterstitialAd ad) => {
			_adcolony = ad;
			Debug.Log("Adcolony init request ok");
		};
		// An expiring ad triggers a fresh request in the same zone, whose result is stored by the
		// handler above.
		AdColony.Ads.OnExpiring += (InterstitialAd ad) => {
			AdOptions adOption = new AdOptions();
			adOption.ShowPrePopup = false;
			adOption.ShowPostPopup = false;
			AdColony.Ads.RequestInterstitialAd(ad.ZoneId, adOption);
		};
		AdColony.Ads.OnRewardGranted += AdColonyReward;
	}

	private static void InitVungle()
	{
		Vungle.init( _vungleID, _vunglePlacementID );
		Vungle.onAdStartedEvent += ( placementID ) => {
			Debug.Log("Ad " + placementID + " is starting!  Pause your game  animation or sound here.");
		};
		Vungle.onAdFinishedEvent += ( placementID, args ) => {
			Debug.Log("Ad finished - placementID " + placementID + ", was call to action clicked:" + args.WasCallToActionClicked + ", is completed view:" + args.IsCompletedView);
			// Only a completed view counts as success; a skipped ad passes false.
			_adCallback(args.IsCompletedView);
		};
		Vungle.adPlayableEvent += ( placementID, adPlayable ) => {
			Debug.Log("Ad's playable state has been changed! placementID " + placementID + ". Now: " + adPlayable);
		};
		Vungle.onLogEvent += ( log ) => {
			Debug.Log("Log: " + log);
		};
		Vungle.onInitializeEvent += () => {
			Debug.Log("SDK initialized");
			// Only the first placement is loaded, and ShowVungle checks that same one.
			Vungle.loadAd ( _vunglePlacementID[0] );
		};
	}

	public static bool ShowAd(AdCallback callback)
	{
		_adCallback = callback;

		if(Application.platform == RuntimePlatform.WindowsEditor)
		{
			_adCallback(true);
			return true;
		}

		// Unity Ads is always tried first. Random.Range(0,2) with int bounds yields 0 or 1, so on
		// 0 AdColony goes before Vungle and on 1 the reverse.
		if(ShowUnityAds())
		{
			return true;
		}
		if(UnityEngine.Random.Range(0,2) == 0)
		{
			if(ShowAdColony())
			{
				return true;
			}
			if(ShowVungle())
			{
				return true;
			}
		}
		else
		{
			if(ShowVungle())
			{
				return true;
			}
			if(ShowAdColony())
			{
				return true;
			}
		}
		// No network was ready; the callback is not invoked in this case.
		return false;
	}

	private static bool ShowUnityAds()
	{
		if(UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideo"))
		{
			Debug.Log("Unity Ads Show");
			UnityEngine.Advertisements.ShowOptions options = new UnityEngine.Advertisements.ShowOptions();
			options.resultCallback = UnityAdsResult;
			UnityEngine.Advertisements.Advertisement.Show("rewardedVideo", options);
			return true;
		}
		return false;		
	}

	private static void UnityAdsResult(UnityEngine.Advertisements.ShowResult result)
	{
		// Only Finished counts as success; Skipped or Failed both pass false.
		_adCallback(result == UnityEngine.Advertisements.ShowResult.Finished);
	}

	private static bool ShowVungle()
	{
		if(Vungle.isAdvertAvailable(_vunglePlacementID[0]))
		{
			Vungle.playAd( _vunglePlacementID[0] );
			return true;
		}
		return false;		
	}

	private static bool ShowAdColony()
	{
		if(_adcolony != null)
		{
			// An expired ad is refused so ShowAd falls through to the next network.
			if(_adcolony.Expired)
			{
				return false;
			}
			AdColony.Ads.ShowAd(_adcolony);
			return true;
		}
		return false;
	}

	private static void AdColonyReward(string zoneId, bool success, string name, int amount)
	{
		Debug.Log(string.Format("AdColony.Ads.OnRewardGranted called\n\tzoneId: {0}\n\tsuccess: {1}\n\tname: {2}\n\tamount: {3}", zoneId, success, name, amount));
		_adCallback(success);
		AdOptions adOption = new AdOptions();
		adOption.ShowPrePopup = false;
		adOption.ShowPostPopup = false;

		// Requests the next ad in the same zone so a later ShowAd has one to show.
		AdColony.Ads.RequestInterstitialAd(zoneId, adOption);
	}
}
