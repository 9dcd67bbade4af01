/// <summary>
/// Each value is the id of its skill in the skill table, so a skill id casts straight to SKILL.
/// </summary>
public enum SKILL
{
	PLAYER_HP = 1,
	PLAYER_POWER = 2,
	PLAYER_SUB = 3,
	V_MAX = 4,
	V_ADD = 5,

	HEAL = 101,
	BERSERKER = 102,
	MORE_FOOD = 103,
	CALL_ALLIES = 104,
	HARD_SKIN = 105,

	AI_HP = 201,
	AI_POWER = 202,
	TYPE_RANGE = 203,
	TYPE_DASH = 204,
	TYPE_GIANT = 205,

	AUTO_GEN = 301,
	STARTING_ALLIES = 302,
	AD_BONUS = 303,
	READER = 304,
	FAST_READY = 305,
}
