/// <summary>
/// Skill tab values that SkillTabUI compares against each skill's _tab.
/// </summary>
public enum SKILL_TAB
{
	STATUS,
	ACTIVE,
	ALLIES,
	ABILITY,
}
