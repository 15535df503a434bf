/*
 * Choices a cancel prompt can return: save, discard, or keep working.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public enum CancelPromptResult
	{
		SaveChanges,
		DoNotSaveChanges,
		DoNotCancel,
	}
}
