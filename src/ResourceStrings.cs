/*
 * Exposes one static Resources.StringRes instance through an instance property, so every
 * ResourceStrings object returns the same resource object.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class ResourceStrings
    {
        private static readonly Resources.StringRes stringResources = new Resources.StringRes();

        public Resources.StringRes StringRes
        {
            get { return stringResources; }
        }
    }
}
