using System;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    /// <summary>
    /// The page image that LoadPageImageRequest received and added to the task's page images.
    /// </summary>
    public class LoadPageImageEventArgs : EventArgs
    {
        public LoadPageImageEventArgs(PageImage pageImage)
        {
            _pageImage = pageImage;
        }

        public PageImage PageImage
        {
            get { return _pageImage; }
        }

        PageImage _pageImage;
    }
}
