/*
 * Sends the XDocument given to the constructor as the body of a POST to SaveTaskXml.aspx in two
 * asynchronous steps. DoRequest asks for the request stream, fillRequestBody writes the XML into
 * it and asks for the response, and responseReceived ends the response. Any exception in either
 * callback leads to ConnectionLost, while a response that ends cleanly leads to XmlSaved.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Linq;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    /// <summary>
    /// Posts the task XML of the session's current task to the web server. XmlSaved or
    /// ConnectionLost is raised once, on the dispatcher.
    /// </summary>
    public class SaveXmlRequest
    {
        private const string SaveTaskXmlPage = "SaveTaskXml.aspx";

        private XDocument _document;

        public event EventHandler XmlSaved;

        public event EventHandler ConnectionLost;

        public SaveXmlRequest(XDocument document)
        {
            Assertions.ArgumentNotNull(document != null);
            _document = document;
        }

        public void DoRequest()
        {
            // The page name is joined by plain string concatenation, so the server URL has to end
            // with a slash.
            Uri uri = new Uri(App.GetServerUrl() + SaveTaskXmlPage);
            HttpWebRequest webRequest = MyWebClient.CreateRequest(uri);
            webRequest.Method = NonLocalizedStrings.PostMethod;
            webRequest.ContentType = NonLocalizedStrings.DefaultContentType;
            // The request is passed as the async state so that each callback can end the same
            // request it began.
            webRequest.BeginGetRequestStream(fillRequestBody, webRequest);
        }

        private void fillRequestBody(IAsyncResult result)
        {
            WebRequest webRequest = (WebRequest)result.AsyncState;
            try
            {
                // Both using blocks close before BeginGetResponse, so the serialized XML is
                // flushed and the body is complete before the response is requested.
                using (Stream requestStream = webRequest.EndGetRequestStream(result))
                {
                    using (StreamWriter writer = new StreamWriter(requestStream))
                    {
                        _document.Save(writer);
                    }
                }
                webRequest.BeginGetResponse(responseReceived, webRequest);
            }
            catch (Exception)
            {
                // This catch covers failures in opening the stream, in saving the document and in
                // starting the response.
                raise(ConnectionLost);
            }
        }

        /// <summary>
        /// The response body is ignored; an error status throws from EndGetResponse.
        /// </summary>
        private void responseReceived(IAsyncResult result)
        {
            try
            {
                WebRequest webRequest = (WebRequest)result.AsyncState;
                // The body is never read; ending the response without an exception is what counts
                // as success.
                using (WebResponse webResponse = webRequest.EndGetResponse(result))
                {
                }
            }
            catch (Exception)
            {
                raise(ConnectionLost);
                // The return keeps a failed response from also raising XmlSaved.
                return;
            }
            raise(XmlSaved);
        }

        private void raise(EventHandler handler)
        {
            // Handler is the event's delegate as it stood when raise was called; it is null when
            // nothing subscribed, and then the queued call does nothing.
            App.CurrentDispatcher.BeginInvoke(() =>
            {
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            });
        }
    }
}
