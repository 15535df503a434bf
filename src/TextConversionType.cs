/*
 * Text conversions: to upper case, to lower case, or removing superfluous spaces.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public enum TextConversionType
	{
		ToUpperCase, 
		ToLowerCase,
		RemoveSuperfluousSpaces
	}
}
