/*
 * AdColony metadata values for education level, with Unknown as zero.
 */
namespace AdColony
{
	public enum AdMetadataEducationLevelType
	{
		Unknown,
		GradeSchool,
		SomeHighSchool,
		HighSchool,
		SomeCollege,
		AssociateDegree,
		BachelorDegree,
		GraduateDegree
	}
}
