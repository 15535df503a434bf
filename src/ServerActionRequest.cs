/*
 * Performs one asynchronous POST to the server's action page, sending an action name with its
 * argument and reporting the reply. DoAction opens the request stream, fillRequestBody writes the
 * formatted body and then asks for the response, and processServerResponse reads the reply whole.
 * Each outcome, reply text or exception, reaches subscribers through ServerActionCompleted on
 * App.CurrentDispatcher.
 */
using System;
using System.IO;
using System.Net;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public class ServerActionRequest
	{
		public event EventHandler<ServerActionCompletedEventArgs> ServerActionCompleted;
		
		public ServerActionRequest( ServerAction action, string argument )
		{
			_action = action;
			_argument = argument;
		}
		
		public void DoAction() 
		{
			// An instance runs only once, so a second DoAction call fails this assertion.
			Assertions.OperationValid( !_isStarted );
			_isStarted = true;
			WebRequest request = WebRequest.Create( App.GetServerUrl() + 
				NonLocalizedStrings.ServerActionPage );
			request.Method = NonLocalizedStrings.PostMethod;
			request.ContentType = NonLocalizedStrings.GeneralContentType;
			
			// The request travels as async state so that each callback can recover it.
			request.BeginGetRequestStream( fillRequestBody, request );
		}
		
		void fillRequestBody( IAsyncResult result ) 
		{
			WebRequest request = ( WebRequest )result.AsyncState;
			try {
				// Disposing the writer and the stream ends the body before the response is
				// requested.
				using( Stream stream = request.EndGetRequestStream( result ) ) {
					using( StreamWriter writer = new StreamWriter( stream ) ) {
						writer.Write( string.Format(
							NonLocalizedStrings.ServerActionRequestFormat,
							_action.ToString(), _argument ) );
					}
				}
			} catch( Exception ex ) {
				// A server that cannot be reached is reported to the caller like a failed response.
				App.CurrentDispatcher.BeginInvoke( () => {
					if( ServerActionCompleted != null ) {
						ServerActionCompleted( this, new ServerActionCompletedEventArgs( null, ex ) );
					}
				} );
				return;
			}
			request.BeginGetResponse( processServerResponse, request );
		}
		
		void processServerResponse( IAsyncResult result ) 
		{
			string resultString = null;
			Exception error = null;
			try {
				// Получаем ответ от сервера.
				WebRequest request = ( WebRequest )result.AsyncState;
				using( WebResponse response = request.EndGetResponse( result ) )
				using( Stream stream = response.GetResponseStream() )
				using( StreamReader reader = new StreamReader( stream ) ) {
					resultString = reader.ReadToEnd();
				}
			} catch( Exception ex ) {
				// On any failure resultString stays null and the exception goes to subscribers
				// instead.
				error = ex;
			}

			// Because the event is raised through the dispatcher, handlers run there and not on
			// the callback thread. With no subscriber, the reply is dropped.
			App.CurrentDispatcher.BeginInvoke( () => {
				if( ServerActionCompleted != null ) {
			ServerActionCompleted( this, new ServerActionCompletedEventArgs( resultString, error ) );
				}
			} );
		}
		
		ServerAction _action;
		string _argument;
		bool _isStarted;
	}
}
