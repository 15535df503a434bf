/*
 * Stages of verification, from invalid XML and nothing-to-verify outcomes through to completion.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public enum VerificationStage
	{
		InvalidXml,
		NothingToVerify,
		NothingToVerifyFromLocalStorage,
		GroupVerification,
		CheckmarkGroupVerification,
		ContextVerification, 
		VerificationCompleted,
	}
}
