/*
 * Immutable description of one page: its id, its modification string, whether a color image
 * exists, and the document and template it belongs to. The constructor stores every value without
 * checks, so null strings are kept as given.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class PageInformation
    {
        public PageInformation(string pageId, string pageModification, bool hasColorImage, string documentId, string documentName, int templateId, int templateVersion)
        {
            _pageId = pageId;
            _pageModification = pageModification;
            _hasColorImage = hasColorImage;
            _documentId = documentId;
            _documentName = documentName;
            _templateId = templateId;
            _templateVersion = templateVersion;
        }

        public string PageId
        {
            get { return _pageId; }
        }

        public string PageModification
        {
            get { return _pageModification; }
        }
        public bool HasColorImage
        {
            get { return _hasColorImage; }
        }

        public string DocumentId
        {
            get { return _documentId; }
        }

        public string DocumentName
        {
            // Read by CheckmarkGroupObject.GetDocumentName to name the document a checkmark group
            // comes from.
            get { return _documentName; }
        }

        public int TemplateId
        {
            get { return _templateId; }
        }
        public int TemplateVersion
        {
            get { return _templateVersion; }
        }

        string _pageId;
        string _pageModification;
        bool _hasColorImage;
        string _documentId;
        string _documentName;
        int _templateId;
        int _templateVersion;
    }
}
