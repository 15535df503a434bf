/*
 * Carries the response body of a GET request with the error, cancel flag and user state of
 * AsyncCompletedEventArgs; MyWebClient sets the body to an empty string when Error is set.
 */
using System.ComponentModel;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class MyWebClientCompletedEventArgs : AsyncCompletedEventArgs
    {
        public MyWebClientCompletedEventArgs(string result, System.Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            Result = result;
        }

        public string Result { get; private set; }
    }
}
