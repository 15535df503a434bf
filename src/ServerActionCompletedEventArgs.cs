/*
 * Event data holding a result string and an exception, both set once in the constructor and
 * exposed read-only. Either may be null.
 */
using System;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class ServerActionCompletedEventArgs : EventArgs
    {
        private string _result;
        private Exception _error;

        public ServerActionCompletedEventArgs(string result, Exception error)
        {
            _result = result;
            _error = error;
        }

        public string Result
        {
            get { return _result; }
        }

        public Exception Error
        {
            get { return _error; }
        }
    }
}
