/*
 * Five symbol sizes declared from smallest to largest, so their values increase with size.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public enum VerificationSymbolSize
	{
		TheSmallest, Smaller, Normal, Larger, TheLargest,
	}
}
