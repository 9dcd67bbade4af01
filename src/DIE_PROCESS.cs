/// <summary>
/// Die steps, declared in the order FADE_OUT, PROGRESS, then FINISH.
/// </summary>
public enum DIE_PROCESS
{
	FADE_OUT,
	PROGRESS,
	FINISH,
}
