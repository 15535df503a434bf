using System;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class RequestCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// A null error marks the request as successful.
        /// </summary>
        public RequestCompletedEventArgs(Exception error)
        {
            _error = error;
        }

		/// <summary> 
		/// Gets a value indicating whether an asynchronous 
		/// operation completed without error. 
		/// </summary> 
		/// <value> 
		/// <b>true</b> if no errors occurred during the execution of an  
		/// asynchronous operation; otherwise, <b>false</b>. 
		/// </value> 
		public bool IsSuccessful
		{
			get 
			{
                return (_error == null);
			}
		}

		/// <summary> 
		/// Gets the exception object that occurred during the  
		/// asynchronous operation. 
		/// </summary> 
		/// <value> 
		/// An exception object that occurred during the execution  
		/// of an asynchronous operation. 
		/// </value> 
		public Exception Error
		{ 
			get 
			{
				return _error;
			} 
		}

        Exception _error;
    }
}
