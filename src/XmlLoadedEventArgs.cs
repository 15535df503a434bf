/*
 * Passes the XDocument given to the constructor, unchanged and possibly null, to handlers through
 * the read-only Document property.
 */
using System;
using System.Xml.Linq;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    /// <summary>
    /// The task XML that LoadXmlRequest received.
    /// </summary>
    public class XmlLoadedEventArgs : EventArgs
    {
        public XmlLoadedEventArgs(XDocument document)
        {
            _document = document;
        }

        public XDocument Document
        {
            get { return _document; }
        }

        XDocument _document;
    }
}
