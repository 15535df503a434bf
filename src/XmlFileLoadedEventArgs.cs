/*
 * Completion data for an XML file request: the parsed XDocument together with the error, if any,
 * kept by the base class.
 */
using System;
using System.Xml.Linq;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class XmlFileLoadedEventArgs : RequestCompletedEventArgs
    {
        public XmlFileLoadedEventArgs(XDocument fileXml, Exception error)
            : base(error)
        {
            _fileXml = fileXml;
        }

        public XDocument FileXml
        {
            get { return _fileXml; }
        }

        XDocument _fileXml;
    }
}
