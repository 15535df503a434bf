/*
 * Three verification policies: verify always, verify only uncertain values, or never verify.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public enum FieldVerificationMode
	{
		VerifyAlways,
		VerifyUncertain,
		VerifyNever
	}
}
