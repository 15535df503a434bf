/*
 * Decodes a page's PNG bytes into a writeable bitmap, remembers the page id and page size, and
 * crops rectangles out of the page. If the PageImage has no size yet, the decoded pixel size is
 * used and is also written back into that PageImage, so callers see the filled-in size afterwards.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class PageBitmap : WriteableBitmapWrapper
    {
        private string _pageId;
        private Size _pageSize;

        public PageBitmap( PageImage pageImage )
        {
            Assertions.ArgumentNotNull( pageImage != null );
            _pageId = pageImage.Id;
            // A 1×1 placeholder bitmap, which SetSource then fills with the decoded PNG.
            Bitmap = new WriteableBitmap( 1, 1 );
            using ( var stream = new MemoryStream( pageImage.PngImage ) ) {
                Bitmap.SetSource( stream );
            }

            if ( pageImage.Size.IsEmpty ) {
                // DEPRECATED : Expected only for backward compatibility
                _pageSize = new Size( Bitmap.PixelWidth, Bitmap.PixelHeight );
                pageImage.Size = _pageSize;
            } else
                _pageSize = pageImage.Size;
        }

        public string PageId
        {
            get
            {
                return _pageId;
            }
        }

        public Size Size
        {
            get
            {
                return _pageSize;
            }
        }

        public WriteableBitmapWrapper CreateCroppedBitmap( Rect rectToCrop )
        {
            // Passes the page width truncated to an int along with the rectangle; for example, a
            // width of 1653.7 becomes 1653.
            return CropBitmap( (int)_pageSize.Width, rectToCrop );
        }
    }
}
