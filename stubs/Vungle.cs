// Stand-in for the Vungle ads SDK (static class Vungle and its finished-ad arguments). Not the real
// service: init reports the SDK initialized, loadAd makes the placement's ad available, and playAd
// reports the ad started, then finished as a completed view. Every callback arrives on a later frame.
using System;
using System.Collections.Generic;

public class AdFinishedEventArgs
{
	public bool WasCallToActionClicked;
	public bool IsCompletedView;
}

public static class Vungle
{
	public static event Action onInitializeEvent;
	public static event Action<string> onAdStartedEvent;
	public static event Action<string, AdFinishedEventArgs> onAdFinishedEvent;
	public static event Action<string, bool> adPlayableEvent;
	public static event Action<string> onLogEvent;

	private static HashSet<string> _available = new HashSet<string>();

	public static void init(string appId, string[] placements)
	{
		UnityEngine.Engine.Later(() => {
			if(onInitializeEvent != null)
			{
				onInitializeEvent();
			}
		});
	}

	public static void loadAd(string placementID)
	{
		UnityEngine.Engine.Later(() => {
			_available.Add(placementID);
			if(adPlayableEvent != null)
			{
				adPlayableEvent(placementID, true);
			}
		});
	}

	public static bool isAdvertAvailable(string placementID)
	{
		return _available.Contains(placementID);
	}

	public static void playAd(string placementID)
	{
		UnityEngine.Engine.Later(() => {
			if(onAdStartedEvent != null)
			{
				onAdStartedEvent(placementID);
			}
			UnityEngine.Engine.Later(() => {
				if(onAdFinishedEvent != null)
				{
					AdFinishedEventArgs args = new AdFinishedEventArgs();
					args.WasCallToActionClicked = false;
					args.IsCompletedView = true;
					onAdFinishedEvent(placementID, args);
				}
			});
		});
	}

	public static void onPause()
	{
	}

	public static void onResume()
	{
	}
}
