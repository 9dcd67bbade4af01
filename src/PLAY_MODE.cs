/// <summary>
/// The states PlayScene.SetMode switches between.
/// </summary>
public enum PLAY_MODE
{
	ROUND,
	FADE_IN,
	TUTORIAL,
	PLAY,
	DIE,
	FADE_OUT,
}
