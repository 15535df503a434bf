/*
 * Static helpers for the verification screens and the task XML. They scroll a ScrollViewer
 * sideways with Shift plus the mouse wheel, flatten an exception chain into text, and parse a
 * bracketed rectangle of edges. They also convert verification states and field modes to and from
 * schema strings. String matching ignores case through NoCaseEquals. Unmatched input goes to
 * Assertions.ArgumentValid(false), and a fixed value is returned if that call returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public static class Tools
	{
		public static void MouseWheelScrolling( ScrollViewer scrollViewer, MouseWheelEventArgs arguments )
		{
			Assertions.ArgumentNotNull( scrollViewer != null );

			// Only acts while Shift is held, moving against Delta, so a wheel Delta of 120 lowers
			// the horizontal offset by 120.
			if ( ( Keyboard.Modifiers & ModifierKeys.Shift ) == ModifierKeys.Shift ) {
				scrollViewer.ScrollToHorizontalOffset( scrollViewer.HorizontalOffset - arguments.Delta );
				// The tiny vertical nudge is part of the sideways scroll.
				scrollViewer.ScrollToVerticalOffset( scrollViewer.VerticalOffset - 0.001 ); // workaround
			}
		}

		public static String GetFullErrorDescription( Exception error )
		{
			String fullDescription = "";
			// Walks the InnerException chain outermost first and appends one block per exception,
			// so one inner exception gives two blocks. A null error returns an empty string.
			for ( Exception currentError = error; currentError != null; currentError = currentError.InnerException ) {

				fullDescription +=	StringRes.Exception + Environment.NewLine + 
									StringRes.ExceptionMessage + currentError.Message + Environment.NewLine + 
									StringRes.ExceptionType + currentError.GetType().Name + Environment.NewLine +	
									StringRes.ExceptionStackTrace + Environment.NewLine + currentError.StackTrace + Environment.NewLine;
			}
			return fullDescription;
		}

		public static Rect ParseRectangle( String rectangleString )
		{
			// Trim strips brackets only at the ends, and the split drops empty entries, so "[10,
			// 20, 110, 220]" yields four parts.
			rectangleString = rectangleString.Trim( new Char[] { '[', ']' } );
			String[] parts = rectangleString.Split( new Char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries );

			Assertions.ArgumentValid( parts.Length == 4 );

			// Int32.Parse throws on any part that is not an integer.
			Int32 left = Int32.Parse( parts[0] );
			Int32 top = Int32.Parse( parts[1] );
			Int32 right = Int32.Parse( parts[2] );
			Int32 bottom = Int32.Parse( parts[3] );

			// The string holds edges, not a size: 10,20,110,220 becomes a Rect at 10,20 sized 100
			// by 200. Rect rejects a negative size, so right below left fails here.
			return new Rect( left, top, right - left, bottom - top );
		}

		public static String ConvertStateToString( VerificationObjectState state )
		{
			switch ( state ) {
				case VerificationObjectState.Confirmed:
					return TaskXmlSchema.ConfirmedStateValue;
				case VerificationObjectState.Corrected:
					return TaskXmlSchema.CorrectedStateValue;
				case VerificationObjectState.Deleted:
					return TaskXmlSchema.DeletedStateValue;
				case VerificationObjectState.Initial:
					return TaskXmlSchema.InitialStateValue;
				case VerificationObjectState.Postponed:
					return TaskXmlSchema.PostponedStateValue;
				default:
					Assertions.ArgumentValid( false );
					return String.Empty;
			}
		}

		/// <summary>
		/// Inverse of ConvertStateToString, so a state survives a round trip whatever case the
		/// stored string uses.
		/// </summary>
		public static VerificationObjectState ConvertStringToState( String stateString )
		{
			if ( stateString.NoCaseEquals( TaskXmlSchema.ConfirmedStateValue ) ) {
				return VerificationObjectState.Confirmed;
			} else if ( stateString.NoCaseEquals( TaskXmlSchema.CorrectedStateValue ) ) {
				return VerificationObjectState.Corrected;
			} else if ( stateString.NoCaseEquals( TaskXmlSchema.DeletedStateValue ) ) {
				return VerificationObjectState.Deleted;
			} else if ( stateString.NoCaseEquals( TaskXmlSchema.InitialStateValue ) ) {
				return VerificationObjectState.Initial;
			} else if ( stateString.NoCaseEquals( TaskXmlSchema.PostponedStateValue ) ) {
				return VerificationObjectState.Postponed;
			} else {
				Assertions.ArgumentValid( false );
				return VerificationObjectState.Initial;
			}
		}

		/// <summary>
		/// Case is ignored; unmatched text falls back to VerifyNever.
		/// </summary>
		public static FieldVerificationMode ConvertStringToVerificationMode( String modeString )
		{
			if ( modeString.NoCaseEquals( TaskXmlSchema.VerifyUncertainValue ) ) {
				return FieldVerificationMode.VerifyUncertain;
			} else if ( modeString.NoCaseEquals( TaskXmlSchema.VerifyAlwaysValue ) ) {
				return FieldVerificationMode.VerifyAlways;
			} else if ( modeString.NoCaseEquals( TaskXmlSchema.VerifyNeverValue ) ) {
				return FieldVerificationMode.VerifyNever;
			} else {
				Assertions.ArgumentValid( false );
				return FieldVerificationMode.VerifyNever;
			}
		}
	}
}
