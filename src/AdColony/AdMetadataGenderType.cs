/*
 * AdColony metadata gender values, where Unknown is the zero default.
 */
namespace AdColony
{
	public enum AdMetadataGenderType
	{
		Unknown,
		Male,
		Female
	}
}
