/*
 * AdColony marital status metadata values, with Unknown as zero default.
 */
using System;

namespace AdColony
{
	public enum AdMetadataMaritalStatusType
	{
		Unknown,
		Single,
		Married
	}
}
