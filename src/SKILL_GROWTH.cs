/// <summary>
/// Skill growth curve options: LINEAR, FACTORIAL, and SQUARE, LINEAR being zero.
/// </summary>
public enum SKILL_GROWTH
{
	LINEAR,
	FACTORIAL,
	SQUARE,
}
