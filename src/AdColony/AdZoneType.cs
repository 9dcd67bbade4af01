/*
 * AdColony zone kinds: interstitial, banner, and native, with interstitial zero.
 */
namespace AdColony
{
	public enum AdZoneType
	{
		AdColonyZoneTypeInterstitial,
		AdColonyZoneTypeBanner,
		AdColonyZoneTypeNative
	}
}
