/// <summary>
/// Four ad network selections, one combining AdColony and Vungle together.
/// </summary>
public enum AD_TYPE
{
	UNITY,
	ADCOLONY,
	VUNGLE,
	ADCOLONY_VUNGLE,
}
