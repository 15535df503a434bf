/*
 * Runs the field-by-field verification screen, where an operator confirms or postpones each field
 * while side panes show the page image, the neighbouring fields and task details. The constructor
 * reads task flags from App.CurrentTask to show, hide or relabel commands, builds the field editor
 * and page image viewer, and subscribes to index events of the shared _currentState. pageLoaded
 * collapses the panes, registers hot keys and starts a one-shot timer that selects the first
 * field. Each field change disables confirm and postpone until _enterTimer fires. Saving writes
 * the task XML to isolated storage, and on most browsers a script onbeforeunload hook calls back
 * into OnBeforeUnload.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Browser;
using System.IO.IsolatedStorage;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;
namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public partial class ContextVerification: System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Wires the layout to task flags, creates the helpers that share _currentState, and
		/// subscribes to events; it selects no field, which happens only after pageLoaded's timer
		/// fires.
		/// </summary>
		public ContextVerification()
		{
			// Required to initialize variables
			InitializeComponent();
			// The host page script is asked for enableCustomization; only a case-insensitive
			// "true" hides the logo and link panel and shows the footer, and any other result,
			// null included, keeps the default layout.
			if( string.Equals( ( string )HtmlPage.Window.Invoke( "gsGetAttribute", new[] { "enableCustomization" } ), bool.TrueString, StringComparison.OrdinalIgnoreCase ) ) {
				logoCanvasImage.Visibility = Visibility.Collapsed;
				logoCanvas.Height = 0;
				linkPanelBorder.Visibility = Visibility.Collapsed;
				TORLATIXFooter.Visibility = Visibility.Visible;
			}
			Loaded += new RoutedEventHandler( pageLoaded );
			// The postpone button and its hot key label follow the same task flag, and initHotKeys
			// registers Ctrl+Enter only under that flag too.
			postponeFieldButton.Visibility = App.CurrentTask.TaskInformation.ShowPosponeButton ? Visibility.Visible : Visibility.Collapsed;
			postponeAllHotKey.Visibility = App.CurrentTask.TaskInformation.ShowPosponeButton ? Visibility.Visible : Visibility.Collapsed;
			saveChangesTextBlock.Visibility = App.CurrentTask.TaskInformation.ShowSaveChangesButton ? Visibility.Visible : Visibility.Collapsed;
			sendToExceptionsTextBlock.Visibility = App.CurrentTask.TaskInformation.ShowSendToExceptionButton ? Visibility.Visible : Visibility.Collapsed;
			discardTaskTextBlock.Visibility = App.CurrentTask.TaskInformation.ShowDiscardButton ? Visibility.Visible : Visibility.Collapsed;
			// A caption or tooltip replaces the markup default only when the task supplies a
			// non-empty value.
			if( !string.IsNullOrEmpty( App.CurrentTask.TaskInformation.DiscardButtonCaption ) ) {
				discardTaskTextBlock.Text = App.CurrentTask.TaskInformation.DiscardButtonCaption;
			}
			if( !string.IsNullOrEmpty( App.CurrentTask.TaskInformation.DiscardButtonToolTip ) ) {
				discardTaskTextBlock.SetValue( ToolTipService.ToolTipProperty, App.CurrentTask.TaskInformation.DiscardButtonToolTip );
			}
			if( !string.IsNullOrEmpty( App.CurrentTask.TaskInformation.RejectButtonCaption ) ) {
				cancelTaskTextBlock.Text = App.CurrentTask.TaskInformation.RejectButtonCaption;
			}
			if( !string.IsNullOrEmpty( App.CurrentTask.TaskInformation.RejectButtonToolTip ) ) {
				cancelTaskTextBlock.SetValue( ToolTipService.ToolTipProperty, App.CurrentTask.TaskInformation.RejectButtonToolTip );
			}
			// Both buttons start disabled, and only enterTimerFired enables them, after a field
			// has been shown.
			confirmFieldButton.IsEnabled = false;
			postponeFieldButton.IsEnabled = false;
			// Passing true also delivers key events that a child editor already handled, so hot
			// keys work while focus is inside a field editor.
			AddHandler( KeyDownEvent, new KeyEventHandler( pageKeyDownFired ), true );
			AddHandler( KeyUpEvent, new KeyEventHandler( pageKeyUpFired ), true );
			// _blockPanel gets the same _currentState instance as this page, so both see one
			// current field.
			_blockPanel = new FieldBlockPanel( fieldScroll, _fieldBlockPanel, _currentState,
				errorTextBlock, doubleVerificationErrorPanelBorder, doubleVerificationErrorTextBlock );
			_pageImageViewer = new ScalablePageImageViewer( pageImagePanelBorder, pageImageScroll,
				pageImageCanvas, wholePageImage, contextFieldRect, null, wholePageRect );
			addLinkMouseHandlers();
			registerOnBeforeUnload();
			// These handlers must be attached before showFieldTextTimerFired sets the indexes, or
			// the first field would never be displayed.
			_currentState.CurrentFieldIndexChanging += new EventHandler( currentFieldIndexChanging );
			_currentState.CurrentFieldIndexChanged += new EventHandler( currentFieldIndexChanged );
			App.CurrentTask.TaskStatistics.StatisticsChanged += new EventHandler( taskStatisticsChanged );
			// The timer is only configured here; currentFieldIndexChanged starts it on each field
			// change.
			_enterTimer.Interval = TimeSpan.FromMilliseconds( Constants.EnterTimerIntervalInMilliSeconds );
			_enterTimer.Tick += new EventHandler( enterTimerFired );
		}

		/// <summary>
		/// All three expand links share one pair of hover handlers that swap the link brush.
		/// </summary>
		private void addLinkMouseHandlers()
		{
			expandPageImageTextBlock.MouseEnter += new MouseEventHandler( linkMouseEnter );
			expandPageImageTextBlock.MouseLeave += new MouseEventHandler( linkMouseLeave );
			expandAnalogFieldTextBlock.MouseEnter += new MouseEventHandler( linkMouseEnter );
			expandAnalogFieldTextBlock.MouseLeave += new MouseEventHandler( linkMouseLeave );
			expandTaskInfoTextBlock.MouseEnter += new MouseEventHandler( linkMouseEnter );
			expandTaskInfoTextBlock.MouseLeave += new MouseEventHandler( linkMouseLeave );
		}

		/// <summary>
		/// The order matters: pageImageScroll is collapsed before selectImageZoom, so a selection
		/// change raised there skips drawing, because showCurrentFieldContextRect draws only while
		/// the pane is visible and no field is selected yet.
		/// </summary>
		private void pageLoaded( object sender, RoutedEventArgs e )
		{
			helpLink.NavigateUri = new Uri( App.GetServerUrl() + StringRes.ContextHelpUrl );
			expandPageImage.Source = new BitmapImage( new Uri( Constants.ExpandImagePath, UriKind.Relative ) );
			pageImageScroll.Visibility = System.Windows.Visibility.Collapsed;
			imageZoomTextBlock.Visibility = Visibility.Collapsed;
			imageZoomComboBox.Visibility = Visibility.Collapsed;
			showHideAnalogFields( false );
			expandTaskInfoImage.Source = new BitmapImage( new Uri( Constants.ExpandImagePath, UriKind.Relative ) );
			taskInfoGrid.Visibility = Visibility.Collapsed;
			// The comment pane is restored from the stored setting; the analog field pane is
			// always collapsed here because its state is not stored.
			changeTaskCommentPaneVisibility( App.CurrentSettings.ShowTaskCommentPane );
			prevFieldButton.IsEnabled = false;
			nextFieldButton.IsEnabled = false;
			fillTaskProperties();
			updateStatistics();
			selectImageZoom();
			initHotKeys();
			// The first field is selected later, through the timer, not during Loaded.
			startShowFieldTextTimer();
		}

		/// <summary>
		/// Creates a new one-shot timer on each call; the 300 ms delay comes from
		/// ShowFieldTextTimerIntervalInMilliSeconds.
		/// </summary>
		private void startShowFieldTextTimer()
		{
			DispatcherTimer timer = new DispatcherTimer();
			timer.Interval = TimeSpan.FromMilliseconds( ShowFieldTextTimerIntervalInMilliSeconds );
			timer.Tick += new EventHandler( showFieldTextTimerFired );
			timer.Start();
		}

		/// <summary>
		/// The timer stops itself and detaches this handler, so the body runs once per timer.
		/// </summary>
		private void showFieldTextTimerFired( object sender, EventArgs e )
		{
			DispatcherTimer timer = sender as DispatcherTimer;
			if( timer != null ) {
				timer.Stop();
				timer.Tick -= showFieldTextTimerFired;
			}
			// The set index is set before the field index, so the field index change raises the
			// changing and changed events for set 0, field 0.
			_currentState.CurrentSetIndex = 0;
			_currentState.CurrentFieldIndex = 0;
			prevFieldButton.IsEnabled = _currentState.CanMoveToPrevField;
			nextFieldButton.IsEnabled = _currentState.CanMoveToNextField;
			// The task info pane is restored from settings only after the first field is shown.
			showHideTaskInfo( App.CurrentSettings.ShowTaskInformationPane );
		}

		/// <summary>
		/// Keeps a 30 px margin inside the border with a 30 px floor: a 200 by 100 border gives a
		/// 170 by 70 scroll area, and a 40 px wide border gives 30, not 10.
		/// </summary>
		private void symbolPanelBorder_SizeChanged( object sender, SizeChangedEventArgs e )
		{
			fieldScroll.Width = Math.Max( symbolPanelBorder.ActualWidth - 30, 30 );
			fieldScroll.Height = Math.Max( symbolPanelBorder.ActualHeight - 30, 30 );
			_blockPanel.SetEditorsMaxHeight( fieldScroll.Height );
		}

		private void expandPageImage_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			showHidePageImagePanel( pageImageScroll.Visibility == Visibility.Collapsed );
		}

		private void expandPageImageTextBlock_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			showHidePageImagePanel( pageImageScroll.Visibility == Visibility.Collapsed );
		}

		/// <summary>
		/// Stores the choice in settings, swaps the expand or collapse icon and toggles the image
		/// and zoom controls; the rectangle is redrawn on show because drawing is skipped while the
		/// pane is hidden.
		/// </summary>
		private void showHidePageImagePanel( bool show )
		{
			App.CurrentSettings.ShowPageImagePane = show;
			expandPageImage.Source = new BitmapImage( new Uri( show ? Constants.CollapseImagePath : Constants.ExpandImagePath, UriKind.Relative ) );
			pageImageScroll.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
			imageZoomTextBlock.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
			imageZoomComboBox.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
			if( show ) {
				showCurrentFieldContextRect();
			}
		}

		private void expandAnalogFieldImage_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			showHideAnalogFields( analogFieldPanelBorder.Visibility == Visibility.Collapsed );
		}

		private void expandAnalogFieldTextBlock_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			showHideAnalogFields( analogFieldPanelBorder.Visibility == Visibility.Collapsed );
		}

		/// <summary>
		/// Unlike the page image and task info panes, this choice is not written to settings.
		/// </summary>
		private void showHideAnalogFields( bool show )
		{
			expandAnalogFieldImage.Source = new BitmapImage( new Uri( show ? Constants.CollapseImagePath : Constants.ExpandImagePath, UriKind.Relative ) );
			analogFieldPanelBorder.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
			if( show ) {
				showAnalogFieldsForCurrentSet();
			}
		}

		private void expandTaskInfoImage_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			showHideTaskInfo( taskInfoGrid.Visibility == Visibility.Collapsed );
		}

		private void expandTaskInfoTextBlock_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			showHideTaskInfo( taskInfoGrid.Visibility == Visibility.Collapsed );
		}

		/// <summary>
		/// Stores the choice in settings so it is restored after the first field is selected.
		/// </summary>
		private void showHideTaskInfo( bool show )
		{
			App.CurrentSettings.ShowTaskInformationPane = show;
			expandTaskInfoImage.Source = new BitmapImage( new Uri( show ? Constants.CollapseImagePath : Constants.ExpandImagePath, UriKind.Relative ) );
			taskInfoGrid.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
		}

		private void closeCommentButton_Click( object sender, RoutedEventArgs e )
		{
			changeTaskCommentPaneVisibility( false );
		}

		private void showTaskCommentPane_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			changeTaskCommentPaneVisibility( true );
		}

		/// <summary>
		/// The comment pane and its show link are mutually exclusive: one is visible exactly when
		/// the other is collapsed.
		/// </summary>
		private void changeTaskCommentPaneVisibility( bool shouldShow )
		{
			var visibility = shouldShow ? Visibility.Visible : Visibility.Collapsed;
			App.CurrentSettings.ShowTaskCommentPane = shouldShow;
			commentPanelBorder.Visibility = visibility;
			showTaskCommentPane.Visibility = visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
		}

		/// <summary>
		/// Hot keys are tried in the order initHotKeys added them; the first whose OnKeyEvent
		/// returns true marks the event handled and stops the search.
		/// </summary>
		private void pageKeyDownFired( object sender, KeyEventArgs e )
		{
			ModifierKeys modifiers = Keyboard.Modifiers;
			foreach( HotKey hotKey in hotKeys ) {
				if( hotKey.OnKeyEvent( e.Key, modifiers ) ) {
					e.Handled = true;
					break;
				}
			}
		}

		/// <summary>
		/// Any key release re-arms Enter handling; with the checks in the confirm and postpone
		/// handlers, holding Enter with auto-repeat acts on one field only until a key is released.
		/// </summary>
		private void pageKeyUpFired( object sender, KeyEventArgs e )
		{
			enterKeyReleased = true;
		}

		/// <summary>
		/// Runs once from pageLoaded; each entry pairs a shortcut with an element and a handler.
		/// </summary>
		private void initHotKeys()
		{
			hotKeys.Add( new HotKey( Shortcut.CtrlAltI, pageImageHotKey, new EventHandler( pageImageHotKeyPressed ) ) );
			hotKeys.Add( new HotKey( Shortcut.CtrlAltF, analogFieldHotKey, new EventHandler( analogFieldHotKeyPressed ) ) );
			hotKeys.Add( new HotKey( Shortcut.CtrlAltT, taskPropertiesHotKey, new EventHandler( taskPropertiesHotKeyPressed ) ) );
			hotKeys.Add( new HotKey( Shortcut.CtrlUp, prevScreenHotKey, new EventHandler( prevFieldHotKeyPressed ) ) );
			hotKeys.Add( new HotKey( Shortcut.CtrlDown, nextScreenHotKey, new EventHandler( nextFieldHotKeyPressed ) ) );
			hotKeys.Add( new HotKey( Shortcut.Enter, confirmAllHotKey, new EventHandler( confirmFieldHotKeyPressed ) ) );
			if( App.CurrentTask.TaskInformation.ShowPosponeButton ) {
				hotKeys.Add( new HotKey( Shortcut.CtrlEnter, postponeAllHotKey, new EventHandler( postponeFieldHotKeyPressed ) ) );
			}
			// Ctrl+Alt+C has no element attached, unlike the other shortcuts.
			hotKeys.Add( new HotKey( Shortcut.CtrlAltC, null, new EventHandler( toggleShowColorPageImages ) ) );
		}

		/// <summary>
		/// Flips color use for page images, redraws the field editors and, when the page image pane
		/// is open, clears the viewer's image tag before redrawing the context rectangle.
		/// </summary>
		private void toggleShowColorPageImages( object sender, EventArgs e )
		{
			App.CurrentTask.PageImages.ShouldUseColorImages = !App.CurrentTask.PageImages.ShouldUseColorImages;
			_blockPanel.Redraw();
			if( pageImageScroll.Visibility == Visibility.Visible ) {
				_pageImageViewer.ClearImageTag();
				showCurrentFieldContextRect();
			}
		}
		private void pageImageHotKeyPressed( object sender, EventArgs e )
		{
			showHidePageImagePanel( pageImageScroll.Visibility == Visibility.Collapsed );
		}

		private void analogFieldHotKeyPressed( object sender, EventArgs e )
		{
			showHideAnalogFields( analogFieldPanelBorder.Visibility == Visibility.Collapsed );
		}

		private void taskPropertiesHotKeyPressed( object sender, EventArgs e )
		{
			showHideTaskInfo( taskInfoGrid.Visibility == Visibility.Collapsed );
		}

		/// <summary>
		/// The hot key checks CanMoveToPrevField itself because, unlike the button, it cannot be
		/// disabled.
		/// </summary>
		private void prevFieldHotKeyPressed( object sender, EventArgs e )
		{
			if( _currentState.CanMoveToPrevField ) {
				moveToPrevNextField( false );
			}
		}

		private void nextFieldHotKeyPressed( object sender, EventArgs e )
		{
			if( _currentState.CanMoveToNextField ) {
				moveToPrevNextField( true );
			}
		}

		/// <summary>
		/// If the editor reports a change to the current field, the field is reset to Initial
		/// before leaving, so an edited field left without confirming does not keep a Confirmed or
		/// Postponed state.
		/// </summary>
		private void moveToPrevNextField( bool moveToNext )
		{
			if( _blockPanel.IsCurrentFieldChanged() ) {
				_currentState.CurrentField.State = VerificationObjectState.Initial;
			}
			_currentState.CurrentFieldIndex += moveToNext ? 1 : -1;
		}

		/// <summary>
		/// Three checks must pass: Enter was released since the last action, the delay after the
		/// field change has elapsed (the button is enabled), and CheckFormatErrors accepts the
		/// text.
		/// </summary>
		private void confirmFieldHotKeyPressed( object sender, EventArgs e )
		{
			if( !enterKeyReleased ) {
				return;
			}
			enterKeyReleased = false;
			if( confirmFieldButton.IsEnabled && _blockPanel.CheckFormatErrors() ) {
				_currentState.ConfirmFieldAndMoveToNext();
			}
		}

		/// <summary>
		/// Uses confirmFieldButton.IsEnabled as the delay check; the shown code enables and
		/// disables both buttons together, so it gives the same answer as the postpone button.
		/// </summary>
		private void postponeFieldHotKeyPressed( object sender, EventArgs e )
		{
			if( !enterKeyReleased ) {
				return;
			}
			enterKeyReleased = false;
			if( confirmFieldButton.IsEnabled ) {
				_currentState.PostponeFieldAndMoveToNext();
			}
		}

		/// <summary>
		/// Disables both actions as soon as the index starts to change, so a repeated key press
		/// cannot act on the field being replaced.
		/// </summary>
		private void currentFieldIndexChanging( object sender, EventArgs e )
		{
			confirmFieldButton.IsEnabled = false;
			postponeFieldButton.IsEnabled = false;
		}

		/// <summary>
		/// Returns without updating the display or starting _enterTimer when the set or field index
		/// is past the end, so in that case both buttons stay disabled.
		/// </summary>
		private void currentFieldIndexChanged( object sender, EventArgs e )
		{
			if( _currentState.CurrentSetIndex >= App.CurrentTask.ContextSets.Count )
				return;
			ContextVerificationSet set = _currentState.CurrentSet;
			if( _currentState.CurrentFieldIndex >= set.Fields.Count )
				return;
			ContextVerificationObject field = _currentState.CurrentField;
			descriptionTextBlock.Text = string.Format( NonLocalizedStrings.ContextFieldNameFormat, field.GetDocumentName(), field.FieldName );
			prevFieldButton.IsEnabled = _currentState.CanMoveToPrevField;
			nextFieldButton.IsEnabled = _currentState.CanMoveToNextField;
			showCurrentFieldContextRect();
			showAnalogFieldsForCurrentSet();
			// Restarts the delay; confirm and postpone become available again only when it
			// elapses.
			_enterTimer.Start();
		}

		/// <summary>
		/// The timer stops itself, so each field change enables the buttons once.
		/// </summary>
		private void enterTimerFired( object sender, EventArgs e )
		{
			_enterTimer.Stop();
			confirmFieldButton.IsEnabled = true;
			postponeFieldButton.IsEnabled = true;
		}

		private void prevFieldButton_Click( object sender, RoutedEventArgs e )
		{
			moveToPrevNextField( false );
		}

		private void nextFieldButton_Click( object sender, RoutedEventArgs e )
		{
			moveToPrevNextField( true );
		}

		/// <summary>
		/// The click path skips the enterKeyReleased check, because the button stays disabled
		/// during the delay.
		/// </summary>
		private void confirmFieldButton_Click( object sender, RoutedEventArgs e )
		{
			if( _blockPanel.CheckFormatErrors() ) {
				_currentState.ConfirmFieldAndMoveToNext();
			}
		}

		private void postponeFieldButton_Click( object sender, RoutedEventArgs e )
		{
			// Postpones without any format check, unlike confirm.
			_currentState.PostponeFieldAndMoveToNext();
		}

		private void taskStatisticsChanged( object sender, EventArgs e )
		{
			updateStatistics();
		}

		/// <summary>
		/// Reformats progress and the three character counters; it runs on load and on every
		/// StatisticsChanged event.
		/// </summary>
		private void updateStatistics()
		{
			progressTextBlock.Text = string.Format( StringRes.ProgressFormat, App.CurrentTask.TaskStatistics.ProgressPercentage );
			confirmedTextBlock.Text = string.Format( StringRes.ConfirmedFormat, App.CurrentTask.TaskStatistics.ConfirmedCharacterCount );
			postponedTextBlock.Text = string.Format( StringRes.PostponedFormat, App.CurrentTask.TaskStatistics.PostponedCharacterCount );
			correctedTextBlock.Text = string.Format( StringRes.CorrectedFormat, App.CurrentTask.TaskStatistics.CorrectedCharacterCount );
		}

		/// <summary>
		/// Each zoom item's Tag holds an integer percentage; the first item equal to the stored
		/// PageImageZoomPercentage is selected, and if none matches the selection is left
		/// unchanged.
		/// </summary>
		private void selectImageZoom()
		{
			for( int i = 0; i < imageZoomComboBox.Items.Count; i++ ) {
				ComboBoxItem item = ( ComboBoxItem )imageZoomComboBox.Items[i];
				if( int.Parse( item.Tag.ToString() ) == App.CurrentSettings.PageImageZoomPercentage ) {
					imageZoomComboBox.SelectedIndex = i;
					break;
				}
			}
		}

		/// <summary>
		/// The new zoom is taken from the selected item's Tag, then the context rectangle is
		/// redrawn if the pane is visible.
		/// </summary>
		private void imageZoomComboBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			ComboBoxItem item = ( ComboBoxItem )imageZoomComboBox.SelectedItem;
			_pageImageViewer.ChangeZoom( int.Parse( item.Tag.ToString() ) );
			showCurrentFieldContextRect();
		}

		/// <summary>
		/// Only the first context rectangle of the current field is drawn, so the field needs at
		/// least one; its coordinates are passed as both rectangle arguments.
		/// </summary>
		private void showCurrentFieldContextRect()
		{
			if( pageImageScroll.Visibility == Visibility.Visible ) {
				ObjectRectangle rect = _currentState.CurrentField.ContextRects[ 0 ];
				_pageImageViewer.Draw( rect.PageId, rect.Coordinates, rect.Coordinates );
			}
		}

		/// <summary>
		/// The scroll area keeps a 30 px margin inside the border.
		/// </summary>
		private void pageImagePanelBorder_SizeChanged( object sender, SizeChangedEventArgs e )
		{
			pageImageScroll.Width = pageImagePanelBorder.ActualWidth - 30;
			// the size of the border changes after the slider has been hidden, in that case call showHidePageImagePanel again
			bool isSliderVisible = pageImageScroll.Visibility == Visibility.Visible;
			// A mismatch between the stored ShowPageImagePane and the actual pane visibility is
			// resolved in favour of the setting.
			if( App.CurrentSettings.ShowPageImagePane != isSliderVisible ) {
				showHidePageImagePanel( App.CurrentSettings.ShowPageImagePane );
			}
		}

		private void analogFieldPanelBorder_SizeChanged( object sender, SizeChangedEventArgs e )
		{
			analogFieldScroll.Width = analogFieldPanelBorder.ActualWidth - 30;
		}

		/// <summary>
		/// Does nothing while the pane is collapsed; showHideAnalogFields calls it again on show.
		/// Either neighbour may come from an adjacent set, and a missing neighbour hides its prompt
		/// and clears its panel.
		/// </summary>
		private void showAnalogFieldsForCurrentSet()
		{
			if( analogFieldPanelBorder.Visibility == Visibility.Visible ) {
				ContextVerificationObject prevField = findPreviousField();
				ContextVerificationObject nextField = findNextField();

				prevFieldPrompt.Visibility = prevField != null ? Visibility.Visible : Visibility.Collapsed;
				drawFieldState( prevField, prevFieldStateImage );
				drawFieldText( prevField, prevFieldTextPanel );

				nextFieldPrompt.Visibility = nextField != null ? Visibility.Visible : Visibility.Collapsed;
				drawFieldState( nextField, nextFieldStateImage );
				drawFieldText( nextField, nextFieldTextPanel );
			}
		}

		/// <summary>
		/// Example: at set 2, field 0 the result is the last field of set 1; at set 0, field 0 it
		/// is null. The previous set is expected to contain at least one field.
		/// </summary>
		private ContextVerificationObject findPreviousField()
		{
			if( _currentState.CurrentFieldIndex > 0 ) {
				ContextVerificationSet currentSet = _currentState.CurrentSet;
				return currentSet.Fields[ _currentState.CurrentFieldIndex - 1 ];
			} else if( _currentState.CurrentSetIndex == 0 ) {
				return null;
			} else {
				ContextVerificationSet prevSet = App.CurrentTask.ContextSets[ _currentState.CurrentSetIndex - 1 ];
				return prevSet.Fields[ prevSet.Fields.Count - 1 ];
			}
		}

		/// <summary>
		/// Example: in a set of 5 fields at field index 4 that is not the last set, the result is
		/// field 0 of the next set; at the last field of the last set it is null.
		/// </summary>
		private ContextVerificationObject findNextField()
		{
			ContextVerificationSet currentSet = _currentState.CurrentSet;
			if( _currentState.CurrentFieldIndex < currentSet.Fields.Count - 1 ) {
				return currentSet.Fields[ _currentState.CurrentFieldIndex + 1 ];
			} else if( _currentState.CurrentSetIndex == App.CurrentTask.ContextSets.Count - 1 ) {
				return null;
			} else {
				ContextVerificationSet nextSet = App.CurrentTask.ContextSets[ _currentState.CurrentSetIndex + 1 ];
				return nextSet.Fields[ 0 ];
			}
		}

		/// <summary>
		/// The image is hidden for a null field; any state other than the three handled ones goes
		/// to the assertion.
		/// </summary>
		private void drawFieldState( ContextVerificationObject field, Image stateImage )
		{
			stateImage.Visibility = Visibility.Collapsed;
			if( field != null ) {
				stateImage.Visibility = Visibility.Visible;
				switch( field.State ) {
					case VerificationObjectState.Initial:
						stateImage.Source = new BitmapImage( new Uri( "Images/FieldInitial.png", UriKind.Relative ) );
						break;
					case VerificationObjectState.Confirmed:
						stateImage.Source = new BitmapImage( new Uri( "Images/FieldConfirmed.png", UriKind.Relative ) );
						break;
					case VerificationObjectState.Postponed:
						stateImage.Source = new BitmapImage( new Uri( "Images/FieldPostponed.png", UriKind.Relative ) );
						break;
					default:
						Assertions.ArgumentValid( false );
						break;
				}
			}
		}

		/// <summary>
		/// The panel is cleared first; a hand cursor is set only when a field exists, marking the
		/// text as clickable.
		/// </summary>
		private void drawFieldText( ContextVerificationObject field, StackPanel textPanel )
		{
			textPanel.Children.Clear();
			textPanel.Cursor = Cursors.Arrow;
			if( field != null ) {
				textPanel.Cursor = Cursors.Hand;
				RichTextViewer textViewer = new RichTextViewer( textPanel );
				textViewer.SizeMultiplier = 1;
				textViewer.SetText( field.Text, field.SymbolFlags, true );
			}
		}

#region ScrollViewer Handlers
		private void analogFieldScroll_MouseWheel( object sender, MouseWheelEventArgs e )
		{
			Tools.MouseWheelScrolling( analogFieldScroll, e );
		}
#endregion ScrollViewer Handlers

		/// <summary>
		/// The prompt's visibility marks whether a previous field exists; unlike
		/// moveToPrevNextField, the current field's state is not reset here when it was edited.
		/// </summary>
		private void prevFieldTextPanel_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			if( prevFieldPrompt.Visibility == Visibility.Visible ) {
				_currentState.CurrentFieldIndex -= 1;
			}
		}

		/// <summary>
		/// Mirrors the previous-field click and moves forward by one when a next field exists.
		/// </summary>
		private void nextFieldTextPanel_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			if( nextFieldPrompt.Visibility == Visibility.Visible ) {
				_currentState.CurrentFieldIndex += 1;
			}
		}

		/// <summary>
		/// The comment prompt is blanked when there is no task comment, while both comment text
		/// blocks are still set.
		/// </summary>
		private void fillTaskProperties()
		{
			operatorTextBlock.Text = string.Format( StringRes.OperatorFormat, App.CurrentTask.TaskInformation.UserName );
			projectTextBlock.Text = string.Format( StringRes.ProjectFormat, App.CurrentTask.TaskInformation.ProjectName );
			batchTextBlock.Text = string.Format( StringRes.BatchFormat, App.CurrentTask.TaskInformation.BatchName );
			taskCommentPromptTextBlock.Text = string.IsNullOrEmpty( App.CurrentTask.TaskInformation.TaskComment ) ? "" : StringRes.TaskCommentPrompt;
			taskCommentTextBlock.Text = App.CurrentTask.TaskInformation.TaskComment;
			commentTextBlock.Text = string.Format( StringRes.TaskCommentFormat, App.CurrentTask.TaskInformation.TaskComment );
		}

		/// <summary>
		/// Saving needs free space of at least twice XmlSize. Otherwise the quota increase is
		/// requested: with XmlSize 1 MB and 1.5 MB free, Quota + 2 MB is requested. If that is
		/// refused nothing is saved, and any exception is shown with its message, type, stack trace
		/// and one level of inner exception.
		/// </summary>
		private void saveChangesTextBlock_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			try {
				using( IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication() ) {
					if( isolatedStorage.AvailableFreeSpace < 2 * App.CurrentTask.XmlSize ) {
						if( isolatedStorage.IncreaseQuotaTo( isolatedStorage.Quota + 2 * App.CurrentTask.XmlSize ) ) {
							// Editor changes are committed to the task before its XML is written.
							_blockPanel.SaveUserChanges();
							App.CurrentTask.SaveXmlToIsolatedStorage( isolatedStorage );
							MessageBoxChildWindow changesSavedMessageBox = new MessageBoxChildWindow( StringRes.ChangesSaved );
							changesSavedMessageBox.Show();
						} else {
							MessageBoxChildWindow localStorageCancelledMessageBox = new MessageBoxChildWindow( StringRes.LocalStorageQuotaCancel );
							localStorageCancelledMessageBox.Show();
						}
					} else {
						_blockPanel.SaveUserChanges();
						App.CurrentTask.SaveXmlToIsolatedStorage( isolatedStorage );
						MessageBoxChildWindow changesSavedMessageBox = new MessageBoxChildWindow( StringRes.ChangesSaved );
						changesSavedMessageBox.Show();
					}
				}
			} catch( Exception ex ) {
				string saveError = StringRes.LocalStorageError + Environment.NewLine + StringRes.Exception + Environment.NewLine + StringRes.ExceptionMessage
					+ ex.Message + Environment.NewLine + StringRes.ExceptionType + ex.GetType().Name + Environment.NewLine + StringRes.ExceptionStackTrace + Environment.NewLine + ex.StackTrace;
				if( ex.InnerException != null ) {
					saveError += Environment.NewLine + StringRes.InnerException + Environment.NewLine + StringRes.ExceptionMessage + ex.InnerException.Message
						+ Environment.NewLine + StringRes.ExceptionType + ex.InnerException.GetType().Name + Environment.NewLine + StringRes.ExceptionStackTrace + Environment.NewLine + ex.InnerException.StackTrace;
				}
				MessageBox.Show( saveError, StringRes.MessageBoxCaption, MessageBoxButton.OK );
			}
		}

		/// <summary>
		/// The outcome is handled when the prompt closes, in cancelPrompt_Closed.
		/// </summary>
		private void cancelTaskTextBlock_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			CancelPromptChildWindow cancelPrompt = new CancelPromptChildWindow();
			cancelPrompt.Closed += new EventHandler( cancelPrompt_Closed );
			cancelPrompt.Show();
		}

		/// <summary>
		/// SaveChanges commits editor edits and then saves and cancels, DoNotSaveChanges cancels
		/// without saving, and any other result leaves the task open.
		/// </summary>
		private void cancelPrompt_Closed( object sender, EventArgs e )
		{
			CancelPromptChildWindow cancelPrompt = ( CancelPromptChildWindow )sender;
			switch( cancelPrompt.Result ) {
				case CancelPromptResult.SaveChanges:
					_blockPanel.SaveUserChanges();
					App.CurrentTask.SaveChangesAndCancelTask();
					break;
				case CancelPromptResult.DoNotSaveChanges:
					App.CurrentTask.Cancel();
					break;
				default: // don't do anything
					break;
			}
		}

		/// <summary>
		/// Hands the task to exceptions right away, with no prompt and no save of the current
		/// edits.
		/// </summary>
		private void sendToExceptionsTextBlock_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			App.CurrentTask.SendToExceptions();
		}

		private void techSupportTextBlock_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			HtmlPage.Window.Navigate( new Uri( StringRes.TechSupportUrl ), "_blank" );
		}

		/// <summary>
		/// Called by the onbeforeunload script; an empty string makes the script return nothing so
		/// no prompt appears. Otherwise it saves without asking for more quota and returns the
		/// close prompt, using the no-save variant with the storage error when saving was skipped
		/// or failed.
		/// </summary>
		[ScriptableMember]
		public string OnBeforeUnload()
		{
			if( !App.CurrentTask.ShouldConfirmExit ) {
				return "";
			}
			string saveError = "";
			try {
				using( IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication() ) {
					if( isolatedStorage.AvailableFreeSpace >= 2 * App.CurrentTask.XmlSize ) {
						_blockPanel.SaveUserChanges();
						App.CurrentTask.SaveXmlToIsolatedStorage( isolatedStorage );
					} else {
						saveError = string.Format( StringRes.StorageError, StringRes.IncreaseQuota );
					}
				}
			} catch( Exception ex ) {
				saveError = string.Format( StringRes.StorageError, ex.Message );
			}
			if( !string.IsNullOrEmpty( saveError ) ) {
				return string.Format( StringRes.ClosePromptNoSave, saveError );
			}
			return StringRes.ClosePrompt;
		}

		/// <summary>
		/// Chrome and Firefox user agents skip the hook entirely, so OnBeforeUnload is never called
		/// there.
		/// </summary>
		private void registerOnBeforeUnload()
		{
			if( HtmlPage.BrowserInformation.UserAgent.IndexOf( "Chrome/" ) != -1 || HtmlPage.BrowserInformation.UserAgent.IndexOf( "Firefox/" ) != -1 ) {
				return;
			}

			// The registration name must match ScriptableObjectName, because the script reaches
			// this page as Content.ContextVerificationPage of the plugin element.
			HtmlPage.RegisterScriptableObject( ScriptableObjectName, this );
			string slAppID = HtmlPage.Plugin.Id;
			// The doubled braces are format escapes; the handler returns a value only when the
			// text is non-empty.
			HtmlPage.Window.Eval( string.Format(
@"window.onbeforeunload = function() {{
					var silverlightApp = document.getElementById('{0}');
					var result = silverlightApp.Content.{1}.OnBeforeUnload();
					if(result.length > 0)
						return result;
				}}", slAppID, ScriptableObjectName ) );
		}

		/// <summary>
		/// Returns the current ShouldConfirmExit and clears it, so a second call returns false
		/// until something sets the flag again.
		/// </summary>
		[ScriptableMember]
		public bool ShouldConfirm()
		{
			bool prev = App.CurrentTask.ShouldConfirmExit;
			App.CurrentTask.ShouldConfirmExit = false;
			return prev;
		}

#region ScrollViewer Handlers
		/// <summary>
		/// Marking the wheel event handled here stops it from going any further.
		/// </summary>
		private void rootScroll_MouseWheel( object sender, MouseWheelEventArgs e )
		{
			e.Handled = true;
		}

		/// <summary>
		/// Wheel scrolling of the field area is delegated to the shared helper.
		/// </summary>
		private void fieldScroll_MouseWheel( object sender, MouseWheelEventArgs e )
		{
			Tools.MouseWheelScrolling( fieldScroll, e );
		}
#endregion ScrollViewer Handlers

		private const int ShowFieldTextTimerIntervalInMilliSeconds = 300;
		/// <summary>
		/// Public, and must match the name used in the onbeforeunload script built by
		/// registerOnBeforeUnload.
		/// </summary>
		public const string ScriptableObjectName = "ContextVerificationPage";

		private FieldBlockPanel _blockPanel;
		private ScalablePageImageViewer _pageImageViewer;
		/// <summary>
		/// Shared with _blockPanel; its index events drive the display and the confirm delay.
		/// </summary>
		private ContextVerificationState _currentState = new ContextVerificationState();
		/// <summary>
		/// Set up in the constructor, started on each field change and stopped by its own tick.
		/// </summary>
		private DispatcherTimer _enterTimer = new DispatcherTimer();
		private List<HotKey> hotKeys = new List<HotKey>();
		/// <summary>
		/// Starts true so the first Enter after load can confirm.
		/// </summary>
		private bool enterKeyReleased = true;

		private void linkMouseEnter( object sender, MouseEventArgs e )
		{
			TextBlock link = sender as TextBlock;
			if( link != null ) {
				link.Foreground = App.GetXamlBrush( "FocusedLinkBrush" );
			}
		}

		private void linkMouseLeave( object sender, MouseEventArgs e )
		{
			TextBlock link = sender as TextBlock;
			if( link != null ) {
				link.Foreground = App.GetXamlBrush( "UnfocusedLinkBrush" );
			}
		}

		/// <summary>
		/// Settings are applied only when the window closes, in settingsWindowClosed.
		/// </summary>
		private void settingsLinkClicked( object sender, MouseButtonEventArgs e )
		{
			SettingsChildWindow settingsChildWindow = new SettingsChildWindow();
			settingsChildWindow.Closed += new EventHandler( settingsWindowClosed );
			settingsChildWindow.Show();
		}

		/// <summary>
		/// Nothing changes unless the dialog returned true; then four settings are copied, the
		/// editors are redrawn and the page image redrawn when visible.
		/// </summary>
		private void settingsWindowClosed( object sender, EventArgs e )
		{
			SettingsChildWindow settingsChildWindow = ( SettingsChildWindow )sender;
			if( settingsChildWindow.DialogResult == true ) {
				App.CurrentTask.PageImages.ShouldUseColorImages = settingsChildWindow.ShouldUseColorImages;
				App.CurrentSettings.ShouldSaveSelectionModeForCheckmarks = settingsChildWindow.ShouldSaveSelectionModeForCheckmarks;
				App.CurrentSettings.SelectFirstUncertainCharacter = settingsChildWindow.SelectFirstUncertainCharacter;
				App.CurrentSettings.SelectWholeFieldText = settingsChildWindow.SelectWholeFieldText;
				_blockPanel.Redraw();
				if( pageImageScroll.Visibility == Visibility.Visible ) {
					_pageImageViewer.ClearImageTag();
					showCurrentFieldContextRect();
				}
			}
		}

		private void discardTaskTextBlock_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			DiscardPromptChildWindow discardPromptCW = new DiscardPromptChildWindow();
			discardPromptCW.Closed += new EventHandler( discardPromptClosed );
			discardPromptCW.Show();
		}

		/// <summary>
		/// On confirmation the editor changes are committed before the task is discarded; any other
		/// result leaves the task untouched.
		/// </summary>
		private void discardPromptClosed( object sender, EventArgs e )
		{
			DiscardPromptChildWindow discardPrompt = ( DiscardPromptChildWindow )sender;
			if( discardPrompt.DialogResult == true ) {
				_blockPanel.SaveUserChanges();
				App.CurrentTask.Discard();
			}
		}
	}
}
