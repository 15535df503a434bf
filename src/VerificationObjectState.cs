/*
 * Pending and Uncertain alias Initial, so all three compare equal.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public enum VerificationObjectState
	{
		Initial, 
		Confirmed, 
		Postponed, 
		Corrected, 
		Deleted,
		Pending = Initial,
		Uncertain = Initial,
	}
}
