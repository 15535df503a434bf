/*
 * Downloads one page's image over HTTP and hands it to the current task on the dispatcher thread.
 * DoRequest picks the stream from the task's colour mode, whether the page has a colour image and
 * the redaction flag, then starts an asynchronous request. responseReceived runs when the response
 * arrives, buffers the body and builds a PageImage. The colour mode picked in DoRequest is kept in
 * a field so that the callback files the image under the same mode. Both outcomes are moved onto
 * the dispatcher: on success the image is added and then PageImageLoaded is raised; on failure
 * PageImageLoadingException is thrown there.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Browser;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    /// <summary>
    /// Fetches one page image (PNG) from the web server, adds it to the task's page images and
    /// raises PageImageLoaded on the dispatcher; a failure throws PageImageLoadingException there.
    /// </summary>
    public class LoadPageImageRequest
    {
        private const string LoadPageImagePageFormat = "LoadPageImage.aspx?pageId={0}&version={1}&stream={2}";

        private string _pageId;
        private bool _isColorImage;

        public event EventHandler<LoadPageImageEventArgs> PageImageLoaded;

        public LoadPageImageRequest(string pageId)
        {
            // A null or empty id is rejected here, before it can reach the query string.
            Assertions.ArgumentValid(!string.IsNullOrEmpty(pageId));
            _pageId = pageId;
        }

        public void DoRequest()
        {
            PageInformation pageInformation = App.CurrentTask.GetPageInformation(_pageId);
            // The image is kept under the mode it was asked for, where GetPageImage looks for it,
            // even when a page without a colour image gets its black-and-white one.
            _isColorImage = App.CurrentTask.PageImages.ShouldUseColorImages;
            // A colour stream needs both the colour mode and a colour image on the page; for
            // example, with colour mode on and HasColorImage false, isColorStream is false.
            bool isColorStream = _isColorImage && pageInformation.HasColorImage;
            string streamName;
            // When the flag is set, the redacted form of the same colour choice is asked for, so
            // there are four possible streams.
            if (App.CurrentTask.TaskInformation.HideAreaWithoutVerificationData)
            {
                streamName = isColorStream ? NonLocalizedStrings.RedactedColorPageImageStreamName : NonLocalizedStrings.RedactedBlackWhitePageImageStreamName;
            }
            else
            {
                streamName = isColorStream ? NonLocalizedStrings.ColorPageImageStreamName : NonLocalizedStrings.BlackWhitePageImageStreamName;
            }

            // Each query value is URL-encoded so that reserved characters such as & or = cannot
            // split the query; the page's modification value is sent as the version.
            Uri uri = new Uri(App.GetServerUrl() + string.Format(LoadPageImagePageFormat, HttpUtility.UrlEncode(_pageId),
                HttpUtility.UrlEncode(pageInformation.PageModification), HttpUtility.UrlEncode(streamName)));
            HttpWebRequest webRequest = MyWebClient.CreateRequest(uri);
            // The request itself is passed as the state object so that the callback can end that
            // same request.
            webRequest.BeginGetResponse(responseReceived, webRequest);
        }

        private void responseReceived(IAsyncResult result)
        {
            PageImage pageImage;
            try
            {
                WebRequest webRequest = (WebRequest)result.AsyncState;
                using (WebResponse webResponse = webRequest.EndGetResponse(result))
                {
                    using (Stream responseStream = webResponse.GetResponseStream())
                    {
                        // The response stream may not know its length, which PageImage needs.
                        MemoryStream pngStream = new MemoryStream();
                        // The body is copied in 4096-byte chunks until Read returns 0 at the end;
                        // Position is then reset so that PageImage reads from the start.
                        byte[] buffer = new byte[4096];
                        int bytesRead;
                        while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            pngStream.Write(buffer, 0, bytesRead);
                        }
                        pngStream.Position = 0;
                        pageImage = new PageImage(_pageId, pngStream);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is rethrown on the dispatcher, wrapped with the page id; the return
                // skips the success path, where pageImage would be unassigned.
                App.CurrentDispatcher.BeginInvoke(() =>
                {
                    throw new PageImageLoadingException(_pageId, ex);
                });
                return;
            }

            App.CurrentDispatcher.BeginInvoke(() =>
            {
                // The image is added before the event is raised, so handlers can already find it
                // among the task's page images.
                App.CurrentTask.PageImages.AddPageImage(pageImage, _isColorImage);
                if (PageImageLoaded != null)
                {
                    PageImageLoaded(this, new LoadPageImageEventArgs(pageImage));
                }
            });
        }
    }
}
