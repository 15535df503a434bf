/*
 * Names the three application pages the verification client distinguishes between.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public enum ApplicationPage
	{
		GroupVerificationPage,
		CheckmarkVerificationPage,
		ContextVerificationPage,
	}
}
