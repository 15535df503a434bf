/*
 * Sends HTTP GET requests and passes the response body as a string to a callback on the UI
 * dispatcher. When the task asks for client HTTP, the browser page's cookies are copied into the
 * request so that they are sent with it.
 */
using System;
using System.Net;
using System.Windows.Browser;
using System.IO;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class MyWebClient
    {
        public static void InvokeGetRequest(Uri uri, MyWebClientCompletedEventHandler Completed)
        {
            HttpWebRequest webRequest = CreateRequest(uri);

            // The response arrives on a background thread, and success and failure are both sent
            // through App.CurrentDispatcher. Completed therefore runs on the UI thread and
            // receives either the body or an empty string with the exception.
            webRequest.BeginGetResponse((o) =>
            {
                try
                {
                    HttpWebResponse response = webRequest.EndGetResponse(o) as HttpWebResponse;
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string result = reader.ReadToEnd();
                        App.CurrentDispatcher.BeginInvoke(() => Completed(webRequest,
                            new MyWebClientCompletedEventArgs(result, null, false, null)));
                    }
                }
                catch (Exception ex)
                {
                    App.CurrentDispatcher.BeginInvoke(() => Completed(webRequest,
                        new MyWebClientCompletedEventArgs("", ex, false, null)));
                }
            }, null);
        }

        public static HttpWebRequest CreateRequest(Uri uri)
        {
            HttpWebRequest webRequest = WebRequest.Create(uri) as HttpWebRequest;

            if (App.CurrentTask.TaskInformation.UseClientHttp)
            {
                // The page's cookie string is a semicolon-separated list, so each entry is added
                // on its own.
                string[] cookies = HtmlPage.Document.Cookies.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                webRequest.CookieContainer = new CookieContainer();
                // Cookies are bound to scheme and host only, so they apply to every path on that
                // host.
                Uri cookieUri = new Uri(uri.Scheme + Uri.SchemeDelimiter + uri.Host);
                foreach (string cookie in cookies)
                    webRequest.CookieContainer.SetCookies(cookieUri, cookie);
            }
            return webRequest;
        }

        public delegate void MyWebClientCompletedEventHandler(object sender, MyWebClientCompletedEventArgs e);
    }
}
