/*
 * Pairs a page id with a rectangle on that page. Both values are set once in the constructor and
 * only exposed through getters, so an instance cannot be changed after it is built.
 */
using System.Windows;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    /// <summary>
    /// A rectangle on one page, in page units; immutable.
    /// </summary>
    public class ObjectRectangle
    {
        private string _pageId;
        private Rect _coordinates;

        public ObjectRectangle(string pageId, Rect coordinates)
        {
            _pageId = pageId;
            _coordinates = coordinates;
        }

        public string PageId
        {
            get { return _pageId; }
        }

        public Rect Coordinates
        {
            get { return _coordinates; }
        }
    }
}
