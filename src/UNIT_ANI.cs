/// <summary>
/// Idle, run and attack animations per weapon style, then DIE.
/// </summary>
public enum UNIT_ANI
{
	IDLE_MELEE,
	RUN_MELEE,
	ATTACK_MELEE,
	IDLE_ASSULT,
	RUN_ASSULT,
	ATTACK_ASSULT,
	IDLE_RPG,
	RUN_RPG,
	ATTACK_RPG,
	DIE,
}
