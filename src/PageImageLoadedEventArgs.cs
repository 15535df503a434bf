/*
 * Completion data for a page image request: the loaded page bitmap together with the error, if
 * any, kept by the base class.
 */
using System;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class PageImageLoadedEventArgs : RequestCompletedEventArgs
    {
        public PageImageLoadedEventArgs(PageBitmap pageBitmap, Exception error)
            : base(error)
        {
            _pageBitmap = pageBitmap;
        }

        public PageBitmap PageBitmap
        {
            get { return _pageBitmap; }
        }

        PageBitmap _pageBitmap;
    }
}
