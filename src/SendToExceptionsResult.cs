/*
 * Outcomes of sending to exceptions; Unknown aliases Cancel, so the two compare equal.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public enum SendToExceptionsResult
	{
		SaveChanges,
		DoNotSaveChanges,
		Cancel,
		Unknown = Cancel
	}
}
