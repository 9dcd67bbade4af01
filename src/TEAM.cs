/// <summary>
/// Two sides, PLAYER and ENEMY, with PLAYER as the zero default.
/// </summary>
public enum TEAM
{
	PLAYER,
	ENEMY,
}
