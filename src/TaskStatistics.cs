/*
 * Tracks verification progress by subscribing to state-change events of three kinds of
 * verification objects and keeping running character and field counts per state. Each Init method
 * must run for an object before its state changes: it adds the object's weight to the totals and
 * hooks the handler. On each change, the handler subtracts that weight from the old state's
 * counter and adds it to the new state's, then raises StatisticsChanged. ProgressPercentage turns
 * the counters into a percentage.
 */
using System;
using System.Linq;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public class TaskStatistics
	{
		/// <summary>
		/// Totals grow only in the Init methods. The per-state counters move only through the
		/// change handlers.
		/// </summary>
		private int _totalCharacterCount;
		private int _confirmedCharacterCount;
		private int _postponedCharacterCount;
		private int _correctedCharacterCount;

		/// <summary>
		/// Only checkmark groups and context objects add fields. Group objects add characters only.
		/// </summary>
		private int _totalFieldCount;
		private int _confirmedFieldCount;
		private int _postponedFieldCount;

		public int TotalCharacterCount
		{
			get { return _totalCharacterCount; }
		}

		public int ConfirmedCharacterCount
		{
			get { return _confirmedCharacterCount; }
		}

		public int PostponedCharacterCount
		{
			get { return _postponedCharacterCount; }
		}

		public int CorrectedCharacterCount
		{
			get { return _correctedCharacterCount; }
		}

		public int ProgressPercentage
		{
			get
			{
				// Returns 100 once every field is confirmed or postponed. With no fields
				// registered it returns 100 at once, and because each field also adds at least one
				// character, the division below never sees a zero total.
				if ( _confirmedFieldCount + _postponedFieldCount >= _totalFieldCount )
				{
					return 100;
				}
				int editedCharacterCount = _confirmedCharacterCount + _postponedCharacterCount + _correctedCharacterCount;
				// The ceiling makes any edit show progress. For example, 1 of 300 characters gives
				// 0.33, which rounds up to 1, and 7 of 20 gives exactly 35.
				int percentage = (int)Math.Ceiling( 100.0 * editedCharacterCount / _totalCharacterCount );
				// Capped at 99, so 100 comes only from the field check. Corrected fields are not
				// counted there, so a task whose characters are all corrected still shows 99.
				return Math.Min( 99, percentage );
			}
		}

		public event EventHandler StatisticsChanged;

		public void InitStatisticsForGroupVerificationObject( GroupVerificationObject symbol )
		{
			symbol.VerificationObjectStateChanged += groupVerificationObjectStateChanged;
			_totalCharacterCount++;
		}

		public void InitStatisticsForCheckmarkVerificationObject( CheckmarkGroupObject checkmarkGroup )
		{
			checkmarkGroup.VerificationObjectStateChanged += checkmarkVerificationObjectStateChanged;
			_totalCharacterCount++;
			_totalFieldCount++;
		}

		public void InitStatisticsForContextVerificationObject( ContextVerificationObject field )
		{
			field.VerificationObjectStateChanged += contextVerificationObjectStateChanged;
			// A context object weighs its initial uncertain count plus one. For example, 4
			// uncertain characters add 5.
			_totalCharacterCount += field.InitialUncertainCharacterCount + 1;
			_totalFieldCount++;
		}

		private void groupVerificationObjectStateChanged( object sender,
			ObjectStateChangedEventArgs e )
		{
			// Moving from Confirmed to Corrected shifts one character from the confirmed counter
			// to the corrected counter. A state the switch ignores contributes nothing on either
			// side.
			changeCharacters( e.OldState, -1 );
			changeCharacters( e.NewState, 1 );

			if ( StatisticsChanged != null )
			{
				StatisticsChanged( this, EventArgs.Empty );
			}
		}

		private void checkmarkVerificationObjectStateChanged( object sender,
			ObjectStateChangedEventArgs e )
		{
			changeCharacters( e.OldState, -1 );
			changeCharacters( e.NewState, 1 );
			changeFields( e.OldState, -1 );
			changeFields( e.NewState, 1 );
			if ( StatisticsChanged != null )
			{
				StatisticsChanged( this, EventArgs.Empty );
			}
		}

		private void contextVerificationObjectStateChanged( object sender, ObjectStateChangedEventArgs e )
		{
			ContextVerificationObject contextVerificationObject = (ContextVerificationObject)sender;
			// The weight is reread from the sender at each change. It must still equal the value
			// added in Init, or the counters drift from the totals.
			changeCharacters( e.OldState, -contextVerificationObject.InitialUncertainCharacterCount - 1 );
			changeCharacters( e.NewState, contextVerificationObject.InitialUncertainCharacterCount + 1 );
			changeFields( e.OldState, -1 );
			changeFields( e.NewState, 1 );

			if ( StatisticsChanged != null )
			{
				StatisticsChanged( this, EventArgs.Empty );
			}
		}

		private void changeCharacters( VerificationObjectState state,
			int characterCount )
		{
			switch ( state )
			{
				case VerificationObjectState.Confirmed:
					_confirmedCharacterCount += characterCount;
					break;
				case VerificationObjectState.Corrected:
				// A deleted object counts as corrected.
				case VerificationObjectState.Deleted:
					_correctedCharacterCount += characterCount;
					break;
				case VerificationObjectState.Postponed:
					_postponedCharacterCount += characterCount;
					break;
			}
		}

		private void changeFields( VerificationObjectState state,
			int fieldCount )
		{
			// Corrected and Deleted states are left out here, so they never advance field
			// completion.
			switch ( state )
			{
				case VerificationObjectState.Confirmed:
					_confirmedFieldCount += fieldCount;
					break;
				case VerificationObjectState.Postponed:
					_postponedFieldCount += fieldCount;
					break;
			}
		}
	}
}
