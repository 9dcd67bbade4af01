/// <summary>
/// Weapon special kinds, with NONE as the zero default value.
/// </summary>
public enum WEAPON_SPECIAL
{
	NONE,
	MULTI,
	FLAME,
	SPEAR,
}
