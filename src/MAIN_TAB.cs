/// <summary>
/// Member order and names differ from SKILL_TAB, so don't cast one to the other.
/// </summary>
public enum MAIN_TAB
{
	STATUS,
	SKILL,
	ALLIES,
	ABILITY,
}
