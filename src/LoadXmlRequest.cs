using System;
using System.Xml.Linq;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    /// <summary>
    /// Reads the task XML of the session's current task from the web server and raises XmlLoaded
    /// on the dispatcher.
    /// </summary>
    public class LoadXmlRequest
    {
        private const string LoadTaskXmlPage = "LoadTaskXml.aspx";

        public event EventHandler<XmlLoadedEventArgs> XmlLoaded;

        public void DoRequest()
        {
            MyWebClient.InvokeGetRequest(new Uri(App.GetServerUrl() + LoadTaskXmlPage), xmlReceived);
        }

        /// <summary>
        /// A server that cannot be reached is reported by App, which cancels the task; a body that
        /// is not XML leads to the InvalidXml stage, as any other invalid task XML.
        /// </summary>
        private void xmlReceived(object sender, MyWebClientCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                throw e.Error;
            }
            XDocument document;
            try
            {
                document = XDocument.Parse(e.Result);
            }
            catch (Exception ex)
            {
                App.SetInvalidXmlError(ex);
                App.ChangeVerificationStage(VerificationStage.InvalidXml);
                return;
            }
            if (XmlLoaded != null)
            {
                XmlLoaded(this, new XmlLoadedEventArgs(document));
            }
        }
    }
}
