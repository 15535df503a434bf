using System;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    /// <summary>
    /// Thrown on the dispatcher when a page image cannot be loaded; App reports it once.
    /// </summary>
    public class PageImageLoadingException : Exception
    {
        public PageImageLoadingException(string pageId, Exception innerException)
            : base("Page image " + pageId + " could not be loaded: " + innerException.Message, innerException)
        {
        }
    }
}
