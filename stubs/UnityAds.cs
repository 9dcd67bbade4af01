// Stand-in for Unity Ads (namespace UnityEngine.Advertisements: Advertisement, ShowOptions,
// ShowResult). Not the real service: an ad is always ready, and showing one reports it watched to the
// end (ShowResult.Finished) on a later frame.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public static bool IsReady(string placementId)
		{
			return true;
		}

		public static void Show(string placementId, ShowOptions options)
		{
			UnityEngine.Engine.Later(() => {
				if(options != null && options.resultCallback != null)
				{
					options.resultCallback(ShowResult.Finished);
				}
			});
		}
	}
}
