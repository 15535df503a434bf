/*
 * Keeps page images in two dictionaries keyed by page Id, one for color images and one for
 * black-and-white. Lookups are served from only one of them, chosen by ShouldUseColorImages.
 * Adding an image whose Id is already present replaces the earlier one in that dictionary.
 */
using System.Collections.Generic;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class PageImageCollection
    {
        Dictionary<string, PageImage> _blackWhitePageImages = new Dictionary<string, PageImage>();
        Dictionary<string, PageImage> _colorPageImages = new Dictionary<string, PageImage>();

        bool _shouldUseColorImages;

        public bool ShouldUseColorImages
        {
            get { return _shouldUseColorImages; }
            set { _shouldUseColorImages = value; }
        }

        public void AddPageImage(PageImage pageImage, bool isColorPage)
        {
            // A null image throws ArgumentNullException before its Id is read.
            Assertions.ArgumentNotNull(pageImage != null);

            if (isColorPage)
            {
                _colorPageImages[pageImage.Id] = pageImage;
            }
            else
            {
                _blackWhitePageImages[pageImage.Id] = pageImage;
            }
        }

        /// <summary>
        /// No fallback between the two sets: with color selected, a page stored only as
        /// black-and-white gives null, and the reverse. A null pageId throws from TryGetValue.
        /// </summary>
        public PageImage GetPageImage(string pageId)
        {
            PageImage result;

            if (_shouldUseColorImages && _colorPageImages.TryGetValue(pageId, out result))
            {
                return result;
            }

            if (!_shouldUseColorImages && _blackWhitePageImages.TryGetValue(pageId, out result))
            {
                return result;
            }

            return null;
        }
    }
}
