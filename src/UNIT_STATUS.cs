/// <summary>
/// Unit states from READY through DIE, with READY as zero default.
/// </summary>
public enum UNIT_STATUS
{
	READY,
	IDLE,
	WAVE,
	MOVE,
	ATTACK,
	DIE,
}
