/*
 * Sends one asynchronous POST to a file service and reports its outcome through the event that
 * matches the request type. DoRequest attaches a cookie or a Basic authorization header and opens
 * the request stream. The stream callback then writes either a formatted load body or a multipart
 * form that carries the fields and the XML document, and starts the response. The response
 * handlers parse XML where the type returns it. Every fire method posts to App.CurrentDispatcher,
 * so handlers run on the dispatcher thread. Each instance serves one request only.
 */
namespace Torlatix.WelleLia.WebStations.DataVerification {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Xml.Linq;

    using Torlatix.WelleLia.WebStations.DataVerification.ServerRequests;

    public class FileServiceRequest {
        /// <summary>
        /// Supplies the URI, content type, request type, identifiers and document for the single
        /// request; it is set once in the constructor.
        /// </summary>
        private FileServiceRequestArguments _arguments;
        /// <summary>
        /// Cleared by the first DoRequest call, so the assertion there rejects any later call on
        /// the same instance.
        /// </summary>
        private bool _canStartRequest = true;

        /// <summary>
        /// Builds one multipart text field: {0} is the boundary (RequestId), {1} the field name and
        /// {2} the value. For boundary "B" and name "n" it yields CRLF, "--B", CRLF, the
        /// disposition header, a blank line and the value. The leading CRLF ends the previous
        /// part's content.
        /// </summary>
        private const string SaveRequestBodyFormat =
            "\r\n--{0}\r\ncontent-disposition: form-data; name=\"{1}\"\r\n\r\n{2}";

        /// <summary>
        /// Opens the binary part with a fixed file name. The caller writes the part's content
        /// directly after the blank line that ends this header.
        /// </summary>
        private const string SaveRequestBlobFormat =
            "\r\n--{0}\r\ncontent-disposition: form-data; name=\"blob\";filename=\"data.txt\"\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: binary\r\n\r\n";

        /// <summary>
        /// Closing delimiter "--B--" for boundary "B". It must be the last thing written, or the
        /// form is incomplete.
        /// </summary>
        private const string SaveRequestEndFormat = "\r\n--{0}--\r\n";

        /// <summary>
        /// Each event is raised on the dispatcher thread. Its arguments hold either the result or
        /// the error, and the result is null when an error is set.
        /// </summary>
        public event EventHandler<XmlFileLoadedEventArgs> DocumentLoaded;

        public event EventHandler<RequestCompletedEventArgs> DocumentSaved;

        public event EventHandler<RequestCompletedEventArgs> DocumentSentToRuleCheck;

        public event EventHandler<XmlFileLoadedEventArgs> DocumentReceivedFromRuleCheck;

        public event EventHandler<PageImageLoadedEventArgs> PageImageLoaded;

        public event EventHandler<XmlFileLoadedEventArgs> TemplateLoaded;

        public FileServiceRequest(FileServiceRequestArguments arguments) {
            Assertions.ArgumentNotNull(arguments != null);
            _arguments = arguments;
        }

        /// <summary>
        /// Authentication is chosen in order: the ticket cookie when client HTTP is used and the
        /// cookie is non-empty, otherwise Basic credentials when a password exists. If neither
        /// applies, the request goes out without credentials.
        /// </summary>
        public void DoRequest() {
            Assertions.ArgumentValid(_canStartRequest);
            _canStartRequest = false;
            WebRequest webRequest = WebRequest.Create(_arguments.FileServiceUri);
            webRequest.Method = RequestStrings.PostMethod;
            // The cookie is read only when UseClientHttp is set. Otherwise the value stays empty
            // and control falls through to the password branch.
            string ticketCookieValue = App.CurrentTask.TaskInformation.UseClientHttp ? App.GetCookieValue(App.TicketCookieName, "") : "";
            if (!string.IsNullOrEmpty(ticketCookieValue)) {
                HttpWebRequest httpWebRequest = (HttpWebRequest)webRequest;
                httpWebRequest.CookieContainer = new CookieContainer();
                // The cookie is registered for a URI built from the service's scheme and host
                // alone, so the port and path of FileServiceUri play no part in matching it.
                httpWebRequest.CookieContainer.SetCookies(new Uri(_arguments.FileServiceUri.Scheme + Uri.SchemeDelimiter
                    + _arguments.FileServiceUri.Host), App.TicketCookieName + "=" + ticketCookieValue);
            } else if (App.CurrentTask.TaskInformation.UserPassword.Length > 0) {
                // The header value is login:password in UTF-8, Base64-encoded. For example, login
                // "u" and password "p" give "u:p", which becomes "Basic dTpw".
                byte[] credentialBytes = System.Text.Encoding.UTF8.GetBytes(App.CurrentTask.TaskInformation.UserLogin + ":"
                    + App.CurrentTask.TaskInformation.UserPassword);
                webRequest.Headers[HttpRequestHeader.Authorization] = "Basic " + System.Convert.ToBase64String(credentialBytes);
            }
            webRequest.ContentType = _arguments.ContentType;
            // The request itself is passed as the async state, so every later callback recovers it
            // from result.AsyncState. No body is written until the stream is ready.
            webRequest.BeginGetRequestStream(requestStreamReady, webRequest);
        }

        /// <summary>
        /// A failure while the body is written (the stream or the body format) is reported like
        /// any other failure, so the caller's event still fires.
        /// </summary>
        private void requestStreamReady(IAsyncResult result) {
            try {
                fillRequestBodyAndSendRequest(result);
            } catch (Exception e) {
                requestFailed(e);
            }
        }

        /// <summary>
        /// Load, ReceiveFromRuleCheck, LoadPageImage and LoadTemplate send the formatted load body.
        /// Save and SendToRuleCheck send the multipart form. Each request type pairs with its own
        /// response handler. An unknown type reaches the assertion, and the catch in
        /// requestStreamReady turns anything that assertion throws into a failure report.
        /// </summary>
        private void fillRequestBodyAndSendRequest(IAsyncResult result) {
            switch (_arguments.Type) {
                case FileServiceRequestType.LoadDocument:
                    fillRequestBodyForLoadObject(result);
                    sendRequest(responseReceivedForLoadDocument, result);
                    break;

                case FileServiceRequestType.SaveDocument:
                    fillRequestBodyForSaveObject(result);
                    sendRequest(responseReceivedForSaveDocument, result);
                    break;

                case FileServiceRequestType.SendToRuleCheck:
                    fillRequestBodyForSaveObject(result);
                    sendRequest(responseReceivedForSendToRuleCheck, result);
                    break;

                case FileServiceRequestType.ReceiveFromRuleCheck:
                    fillRequestBodyForLoadObject(result);
                    sendRequest(responseReceivedForReceiveFromRuleCheck, result);
                    break;

                case FileServiceRequestType.LoadPageImage:
                    fillRequestBodyForLoadObject(result);
                    sendRequest(responseReceivedForLoadPageImage, result);
                    break;

                case FileServiceRequestType.LoadTemplate:
                    fillRequestBodyForLoadObject(result);
                    sendRequest(responseReceivedForLoadTemplate, result);
                    break;

                default:
                    Assertions.ArgumentValid(false);
                    break;
            }
        }

        /// <summary>
        /// Writes the whole body in one call, with the seven identifiers in the order
        /// LoadRequestBodyFormat expects. Disposing the writer and the stream completes the body
        /// before sendRequest asks for the response.
        /// </summary>
        private void fillRequestBodyForLoadObject(IAsyncResult result) {
            WebRequest webRequest = (WebRequest)result.AsyncState;
            using (Stream requestStream = webRequest.EndGetRequestStream(result)) {
                using (StreamWriter request = new StreamWriter(requestStream)) {
                    request.Write(string.Format(RequestStrings.LoadRequestBodyFormat, _arguments.SessionId,
                        _arguments.ProjectId, _arguments.BatchId, _arguments.ObjectType, _arguments.StreamName,
                        _arguments.ObjectId, _arguments.ObjectVersion));
                }
            }
        }

        /// <summary>
        /// Writes the form fields in a fixed order (action, session, project, batch, object type,
        /// stream name, object id, version), then the XML as a blob and then the closing delimiter,
        /// all using RequestId as the boundary. The server can split the parts only if ContentType
        /// names that same boundary.
        /// </summary>
        private void fillRequestBodyForSaveObject(IAsyncResult result) {
            WebRequest webRequest = (WebRequest)result.AsyncState;
            using (Stream requestStream = webRequest.EndGetRequestStream(result)) {
                using (StreamWriter request = new StreamWriter(requestStream)) {
                    request.Write(string.Format(SaveRequestBodyFormat, _arguments.RequestId, RequestStrings.Action,
                        RequestStrings.Save));
                    request.Write(string.Format(SaveRequestBodyFormat, _arguments.RequestId, RequestStrings.SessionId,
                        _arguments.SessionId));
                    request.Write(string.Format(SaveRequestBodyFormat, _arguments.RequestId, RequestStrings.ProjectId,
                        _arguments.ProjectId));
                    request.Write(string.Format(SaveRequestBodyFormat, _arguments.RequestId, RequestStrings.BatchId,
                        _arguments.BatchId));
                    request.Write(string.Format(SaveRequestBodyFormat, _arguments.RequestId, RequestStrings.ObjectType,
                        _arguments.ObjectType));

                    //stream name passed as base64 string for workaround in some browsers that do not allow
                    //sending file names containing the characters \ / : * ? " < > |
                    byte[] streamNameBytesUnicode =  System.Text.Encoding.Unicode.GetBytes(_arguments.StreamName);
                    request.Write(string.Format(SaveRequestBodyFormat, _arguments.RequestId, RequestStrings.StreamName,
                        System.Convert.ToBase64String(streamNameBytesUnicode)));
 
                    request.Write(string.Format(SaveRequestBodyFormat, _arguments.RequestId, RequestStrings.ObjectId,
                        _arguments.ObjectId));
                    request.Write(string.Format(SaveRequestBodyFormat, _arguments.RequestId,
                        RequestStrings.ObjectVersion, _arguments.ObjectVersion));
                    request.Write(string.Format(SaveRequestBlobFormat, _arguments.RequestId));
                    // The document is serialized straight into the same writer, so the XML forms
                    // the content of the blob part.
                    _arguments.DocumentXml.Save(request);
                    request.Write(string.Format(SaveRequestEndFormat, _arguments.RequestId));
                }
            }
        }

        /// <summary>
        /// Any exception thrown synchronously by BeginGetResponse is reported through the type's
        /// event instead of propagating.
        /// </summary>
        private void sendRequest(AsyncCallback responseReceived, IAsyncResult result) {
            WebRequest webRequest = (WebRequest)result.AsyncState;
            try {
                webRequest.BeginGetResponse(responseReceived, webRequest);
            } catch (Exception e) {
                requestFailed(e);
            }
        }

        /// <summary>
        /// Maps a failure to the event of the current request type with a null result, so a caller
        /// waiting on that event gets a reply even when the request fails.
        /// </summary>
        private void requestFailed(Exception error) {
            switch (_arguments.Type) {
                case FileServiceRequestType.LoadDocument:
                    fireDocumentLoaded(null, error);
                    break;

                case FileServiceRequestType.SaveDocument:
                    fireDocumentSaved(error);
                    break;

                case FileServiceRequestType.SendToRuleCheck:
                    fireDocumentSentToRuleCheck(error);
                    break;

                case FileServiceRequestType.ReceiveFromRuleCheck:
                    fireDocumentReceivedFromRuleCheck(null, error);
                    break;

                case FileServiceRequestType.LoadPageImage:
                    firePageImageLoaded(null, error);
                    break;

                case FileServiceRequestType.LoadTemplate:
                    fireTemplateLoaded(null, error);
                    break;

                default:
                    Assertions.ArgumentValid(false);
                    break;
            }
        }

        /// <summary>
        /// EndGetResponse throws for failed requests, and XDocument.Load throws for a body that is
        /// not valid XML. Both cases land in the catch, so the event carries either a parsed
        /// document or an error. The response is fully read and disposed before the event is
        /// queued.
        /// </summary>
        private void responseReceivedForLoadDocument(IAsyncResult result) {
            try {
                WebRequest webRequest = (WebRequest)result.AsyncState;
                XDocument documentXml = null;
                using (WebResponse webResponse = webRequest.EndGetResponse(result)) {
                    using (Stream responseStream = webResponse.GetResponseStream()) {
                        documentXml = XDocument.Load(responseStream);
                    }
                }
                fireDocumentLoaded(documentXml, null);
            } catch (Exception e) {
                fireDocumentLoaded(null, e);
            }
        }

        /// <summary>
        /// The null check runs on the dispatcher thread when the posted action executes, not at the
        /// moment of the call. A handler attached in between still receives the event.
        /// </summary>
        private void fireDocumentLoaded(XDocument documentXml, Exception error) {
            App.CurrentDispatcher.BeginInvoke(() => {
                if (DocumentLoaded != null) {
                    DocumentLoaded(this, new XmlFileLoadedEventArgs(documentXml, error));
                }
            });
        }

        /// <summary>
        /// The response body is not read. Success means only that EndGetResponse returned without
        /// throwing, and the response is disposed at once.
        /// </summary>
        private void responseReceivedForSaveDocument(IAsyncResult result) {
            try {
                WebRequest webRequest = (WebRequest)result.AsyncState;
                using (WebResponse webResponse = webRequest.EndGetResponse(result)) {
                }
                fireDocumentSaved(null);
            } catch (Exception e) {
                fireDocumentSaved(e);
            }
        }

        private void fireDocumentSaved(Exception error) {
            App.CurrentDispatcher.BeginInvoke(() => {
                if (DocumentSaved != null) {
                    DocumentSaved(this, new RequestCompletedEventArgs(error));
                }
            });
        }

        /// <summary>
        /// Follows the same rule as the save handler: completing the response without an exception
        /// counts as success.
        /// </summary>
        private void responseReceivedForSendToRuleCheck(IAsyncResult result) {
            try {
                WebRequest webRequest = (WebRequest)result.AsyncState;
                using (WebResponse webResponse = webRequest.EndGetResponse(result)) {
                }
                fireDocumentSentToRuleCheck(null);
            } catch (Exception e) {
                fireDocumentSentToRuleCheck(e);
            }
        }

        private void fireDocumentSentToRuleCheck(Exception error) {
            App.CurrentDispatcher.BeginInvoke(() => {
                if (DocumentSentToRuleCheck != null) {
                    DocumentSentToRuleCheck(this, new RequestCompletedEventArgs(error));
                }
            });
        }

        /// <summary>
        /// Parses the response as XML in the same way as responseReceivedForLoadDocument, but
        /// reports the result through DocumentReceivedFromRuleCheck.
        /// </summary>
        private void responseReceivedForReceiveFromRuleCheck(IAsyncResult result) {
            try {
                WebRequest webRequest = (WebRequest)result.AsyncState;
                XDocument documentXml = null;
                using (WebResponse webResponse = webRequest.EndGetResponse(result)) {
                    using (Stream responseStream = webResponse.GetResponseStream()) {
                        documentXml = XDocument.Load(responseStream);
                    }
                }
                fireDocumentReceivedFromRuleCheck(documentXml, null);
            } catch (Exception e) {
                fireDocumentReceivedFromRuleCheck(null, e);
            }
        }

        private void fireDocumentReceivedFromRuleCheck(XDocument documentXml, Exception error) {
            App.CurrentDispatcher.BeginInvoke(() => {
                if (DocumentReceivedFromRuleCheck != null) {
                    DocumentReceivedFromRuleCheck(this, new XmlFileLoadedEventArgs(documentXml, error));
                }
            });
        }

        private void responseReceivedForLoadPageImage(IAsyncResult result) {
        }

        /// <summary>
        /// Posts the page bitmap or the error to the dispatcher before raising PageImageLoaded.
        /// </summary>
        private void firePageImageLoaded(PageBitmap pageBitmap, Exception error) {
            App.CurrentDispatcher.BeginInvoke(() => {
                if (PageImageLoaded != null) {
                    PageImageLoaded(this, new PageImageLoadedEventArgs(pageBitmap, error));
                }
            });
        }

        /// <summary>
        /// Parses the response body as the template XML. Any failure while receiving or parsing is
        /// reported with a null template.
        /// </summary>
        private void responseReceivedForLoadTemplate(IAsyncResult result) {
            try {
                WebRequest webRequest = (WebRequest)result.AsyncState;
                XDocument templateXml = null;
                using (WebResponse webResponse = webRequest.EndGetResponse(result)) {
                    using (Stream responseStream = webResponse.GetResponseStream()) {
                        templateXml = XDocument.Load(responseStream);
                    }
                }
                fireTemplateLoaded(templateXml, null);
            } catch (Exception e) {
                fireTemplateLoaded(null, e);
            }
        }

        private void fireTemplateLoaded(XDocument templateXml, Exception error) {
            App.CurrentDispatcher.BeginInvoke(() => {
                if (TemplateLoaded != null) {
                    TemplateLoaded(this, new XmlFileLoadedEventArgs(templateXml, error));
                }
            });
        }
    }
}
