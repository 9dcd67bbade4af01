/// <summary>
/// Cost categories READER, ALLIES and OTHER, with READER as zero.
/// </summary>
public enum COST_TYPE
{
	READER,
	ALLIES,
	OTHER,
}
