/*
 * Shows the checkmarks of the verification state's current field as controls in a stack panel and
 * checks the selected count against the field's min and max. Each change of the current field
 * index calls redraw, which rebuilds the controls, refreshes the error text and then fills in
 * checkmark images from the field's page image, loading that page asynchronously when it is not
 * cached. A click on a checkmark comes back through checkChanged, which applies single or multiple
 * selection according to the app settings. Key handlers on the panel move focus, show an image
 * tooltip, undo and select all.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public class CheckmarkGroupPanel
	{
		private StackPanel _parentPanel;
		private TextBlock _errorTextBlock;
		
		/// <summary>
		/// Controls built by the last redraw, in the same order as the current field's checkmarks;
		/// the handlers that walk or index this list rely on that order.
		/// </summary>
		private List<CheckmarkControl> _checkmarks = new List<CheckmarkControl>();

		/// <summary>
		/// CurrentField is read again on every call, so each method acts on whichever group is
		/// current at that moment.
		/// </summary>
		private CheckmarkVerificationState _currentState;

		public CheckmarkGroupPanel( StackPanel parentPanel, TextBlock selectionModeLink, TextBlock errorTextBlock,
			CheckmarkVerificationState currentState )
		{
			Assertions.ArgumentNotNull( parentPanel != null );
			this._parentPanel = parentPanel;
			Assertions.ArgumentNotNull( errorTextBlock != null );
			this._errorTextBlock = errorTextBlock;
			Assertions.ArgumentNotNull( currentState != null );
			this._currentState = currentState;
			
			// Because of this subscription, every move to another field rebuilds the panel without
			// the owner calling Redraw.
			_currentState.CurrentFieldIndexChanged += new EventHandler( currentFieldIndexChanged );

			_parentPanel.KeyDown += new KeyEventHandler( panelKeyPressed );
			_parentPanel.MouseLeftButtonDown += new MouseButtonEventHandler( panelClicked );
			selectionModeLink.MouseLeftButtonDown += new MouseButtonEventHandler( selectionModeChanged );
		}

		public void Redraw()
		{
			redraw();
		}

		/// <summary>
		/// Undoes every checkmark object of the current field, then rebuilds the controls from
		/// those objects.
		/// </summary>
		public void Undo()
		{
			foreach( CheckmarkObject checkmark in _currentState.CurrentField.Checkmarks )
				checkmark.Undo();
			redraw();
		}

		/// <summary>
		/// Returns true when the checked count is within the field's range; otherwise shows the
		/// error message in a child window and returns false.
		/// </summary>
		public bool CheckErrors()
		{
			string errorMessage = getFormatErrorMessage();
			if( string.IsNullOrEmpty( errorMessage ) )
				return true;

			MessageBoxChildWindow messageBox = new MessageBoxChildWindow( errorMessage );
			messageBox.Show();
			return false;
		}

		#region Event handlers

		private void currentFieldIndexChanged( object sender, EventArgs e )
		{
			// Unless the setting says to keep it, the selection mode goes back to single selection
			// whenever the field changes.
			if( !App.CurrentSettings.ShouldSaveSelectionModeForCheckmarks )
				App.CurrentSettings.IsMultipleSelectionForCheckmarks = false;

			redraw();
		}

		#endregion

		private void redraw()
		{
			// Old controls hide their tooltip and drop their image before they are discarded.
			foreach( CheckmarkControl checkmark in _checkmarks ) {
				checkmark.HideToolTip();
				checkmark.ClearImage();
			}

			_parentPanel.Children.Clear();
			_checkmarks.Clear();

			CheckmarkGroupObject checkmarkGroup = _currentState.CurrentField;
			for( int i = 0; i < checkmarkGroup.Checkmarks.Length; i++ ) {
				// Each control gets the group and its index into Checkmarks, so control i stands
				// for checkmark i.
				CheckmarkControl checkmark = new CheckmarkControl( checkmarkGroup, i, _parentPanel );
				checkmark.CheckChanged += new EventHandler<CheckChangedEventArgs>( checkChanged );
				_checkmarks.Add( checkmark );
			}

			// This runs after the list is refilled because getFormatErrorMessage counts checked
			// items from these controls.
			checkFormatErrors();

			// Отображаем изображения активных картинок
			PageImage checkmarkGroupImage = App.CurrentTask.PageImages.GetPageImage( checkmarkGroup.ContextRectangles[ 0 ].PageId );
			// The page of the first context rectangle stands for the whole group; if that page is
			// cached, images are built at once and no request is made.
			if( checkmarkGroupImage != null ) {
				createCheckmarkImages( checkmarkGroupImage );
				return;
			}

			// When the page is not cached, images are built later in
			// checkmarkGroupPageImageLoaded, after the request completes.
			LoadPageImageRequest request = new LoadPageImageRequest( checkmarkGroup.ContextRectangles[ 0 ].PageId );
			request.PageImageLoaded += new EventHandler<LoadPageImageEventArgs>( checkmarkGroupPageImageLoaded );
			request.DoRequest();
		}

		private void checkFormatErrors()
		{
			string errorMessage = getFormatErrorMessage();
			bool haveFormatErrors = !string.IsNullOrEmpty( errorMessage );
			bool haveDoubleVerificationErrors = _currentState.CurrentField.State != VerificationObjectState.Confirmed &&
				!string.IsNullOrEmpty( _currentState.CurrentField.DoubleVerificationError );
			// The error line shows the format error, the double verification error, or both joined
			// by a newline. A double verification error counts only while the field is not
			// confirmed, and when there is no error the block collapses but keeps its old text.
			_errorTextBlock.Visibility = ( haveFormatErrors || haveDoubleVerificationErrors ) ? Visibility.Visible : Visibility.Collapsed;
			if( haveFormatErrors ) {
				if( haveDoubleVerificationErrors )
					_errorTextBlock.Text = errorMessage + Environment.NewLine + _currentState.CurrentField.DoubleVerificationError;
				else
					_errorTextBlock.Text = errorMessage;
			}
			else if( haveDoubleVerificationErrors )
				_errorTextBlock.Text = _currentState.CurrentField.DoubleVerificationError;
		}

		private string getFormatErrorMessage()
		{
			int checkmarksCount = 0;
			foreach( CheckmarkControl checkmark in _checkmarks ) {
				if( checkmark.IsChecked )
					checkmarksCount++;
			}

			// An empty string means the count is in range, e.g. 1 checked with min 0 and max 1.
			if( checkmarksCount >= _currentState.CurrentField.MinSelectedCount &&
				 checkmarksCount <= _currentState.CurrentField.MaxSelectedCount )
				return string.Empty;

			// The message depends on the range. Example: min 1, max 1 and nothing checked; max is
			// not above 1 and min is not 0, so the last message is returned.
			if( _currentState.CurrentField.MaxSelectedCount > 1 )
				return Resources.StringRes.OneInfCheckmarkGroupError;

			if( _currentState.CurrentField.MinSelectedCount == 0 )
				return Resources.StringRes.ZeroOneCheckmarkGroupError;
			return Resources.StringRes.OneOneCheckmarkGroupError;
		}

		private void checkmarkGroupPageImageLoaded( object sender, LoadPageImageEventArgs e )
		{
			// A page asked for by a group shown earlier is not the current group's page.
			if( e.PageImage.Id == _currentState.CurrentField.ContextRectangles[ 0 ].PageId )
				createCheckmarkImages( e.PageImage );
		}

		private void createCheckmarkImages( PageImage checkmarkGroupImage )
		{
			CheckmarkGroupObject checkmarkGroup = _currentState.CurrentField;
			// One bitmap of the group page serves every control whose checkmark lies on that page,
			// checkmarks on other pages build their own image, and the bitmap is cleared once all
			// are done.
			PageBitmap pageBitmap = new PageBitmap( checkmarkGroupImage );
			foreach( CheckmarkControl checkmark in _checkmarks ) {
				if( checkmark.PageId == checkmarkGroup.ContextRectangles[ 0 ].PageId )
					checkmark.CreateImageFromGroupImage( pageBitmap );
				else
					checkmark.CreateImage();
			}
			pageBitmap.Clear();
		}

		private void checkChanged( object sender, CheckChangedEventArgs e )
		{
			// The others are unchecked only when the event asks for it and multiple selection is
			// off; otherwise the trigger just toggles.
			changeCheckmarkStates( e.Trigger, e.ShouldUncheckTheOthers && !App.CurrentSettings.IsMultipleSelectionForCheckmarks );
		}

		private void changeCheckmarkStates( CheckmarkControl trigger, bool shouldUncheckTheOthers )
		{
			if( !shouldUncheckTheOthers )
				trigger.IsChecked = !trigger.IsChecked;
			else {
				foreach( CheckmarkControl checkmark in _checkmarks ) {
					// In single selection the trigger ends up checked and every other control
					// unchecked, even if the trigger was already checked.
					checkmark.IsChecked = checkmark == trigger;
				}
			}

			checkFormatErrors();
		}

		private void panelClicked( object sender, MouseButtonEventArgs e )
		{
			foreach( CheckmarkControl checkmark in _checkmarks )
				checkmark.HideToolTip();
		}

		private void panelKeyPressed( object sender, KeyEventArgs e )
		{
			foreach( CheckmarkControl checkmark in _checkmarks )
				checkmark.HideToolTip();

			// Arrow keys with no modifiers move focus: Up and Left go back one, Down and Right go
			// forward one.
			if( ( e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Down || e.Key == Key.Right ) &&
				 Keyboard.Modifiers == ModifierKeys.None ) {
				moveFocusPosition( e.Key == Key.Up || e.Key == Key.Left );
				return;
			}

			if( e.Key == Key.Home && Keyboard.Modifiers == ModifierKeys.None ) {
				_checkmarks[ 0 ].SetFocus();
				return;
			}

			if( e.Key == Key.End && Keyboard.Modifiers == ModifierKeys.None ) {
				_checkmarks[ _checkmarks.Count - 1 ].SetFocus();
				return;
			}

			// F2 works with any modifiers, unlike the other keys.
			if( e.Key == Key.F2 ) {
				showFocusedCheckmarkImage();
				return;
			}

			if( e.Key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control ) {
				Undo();
				return;
			}

			if( e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control ) {
				selectAll();
				return;
			}
		}

		private void moveFocusPosition( bool shouldMoveUp )
		{
			// With nothing focused, focus goes to the first control and the move starts from index
			// 0, so Down lands on index 1 and Up stays on index 0.
			int focusPosition = findFocusPosition();
			if( focusPosition == -1 ) {
				_checkmarks[ 0 ].SetFocus();
				focusPosition = 0;
			}

			int newFocusPosition = shouldMoveUp ? focusPosition - 1 : focusPosition + 1;
			// A move past either end is ignored and focus stays where it is.
			if( newFocusPosition >= 0 && newFocusPosition < _checkmarks.Count )
				_checkmarks[ newFocusPosition ].SetFocus();
		}

		private int findFocusPosition()
		{
			for( int i = 0; i < _checkmarks.Count; i++ ) {
				if( _checkmarks[ i ].HasFocus() )
					return i;
			}
			return -1;
		}

		private void showFocusedCheckmarkImage()
		{
			int focusPosition = findFocusPosition();
			if( focusPosition == -1 ) {
				_checkmarks[ 0 ].SetFocus();
				focusPosition = 0;
			}
			_checkmarks[ focusPosition ].ShowToolTip();
		}

		private void selectionModeChanged( object sender, MouseButtonEventArgs e )
		{
			// Only flips the shared setting, which takes effect on the next click handled by
			// checkChanged.
			App.CurrentSettings.IsMultipleSelectionForCheckmarks = !App.CurrentSettings.IsMultipleSelectionForCheckmarks;
		}

		private void selectAll()
		{
			// If any control is unchecked, all become checked; they are all cleared only when all
			// are already checked. E.g. 2 of 3 checked gives 3 checked, and 3 of 3 gives none.
			bool shouldCheckAll = false;
			foreach( CheckmarkControl checkmark in _checkmarks ) {
				if( !checkmark.IsChecked ) {
					shouldCheckAll = true;
					break;
				}
			}

			foreach( CheckmarkControl checkmark in _checkmarks )
				checkmark.IsChecked = shouldCheckAll;

			checkFormatErrors();
		}
	}
}
