/*
 * Two server actions, loading and saving user settings.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public enum ServerAction
	{
		LoadUserSettings, 
		SaveUserSettings
	}
}
