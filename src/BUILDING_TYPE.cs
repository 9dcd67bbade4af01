public enum BUILDING
{
	/// <summary>
	/// WALL is the default value, the type DataManager gives an unrecognised type.
	/// </summary>
	WALL,
	BREAK,
	BOMB,
	MACHINE,
}
