/*
 * Kinds of file service request, from loading documents to rule checks and templates.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public enum FileServiceRequestType
	{
		LoadDocument,
		SaveDocument,
		SendToRuleCheck,
		ReceiveFromRuleCheck,
		LoadPageImage,
		LoadTemplate,
	}
}
