/// <summary>
/// Character special kinds, with NONE as the zero default value.
/// </summary>
public enum CHAR_SPECIAL
{
	NONE,
	DASH,
	GIANT,
}
