/*
 * Runs the page where the operator checks checkmark groups one at a time. The constructor sets
 * controls from App.CurrentTask.TaskInformation and wires handlers. It also builds a
 * CheckmarkGroupPanel and a ScalablePageImageViewer, and subscribes to the index events of a
 * shared CheckmarkVerificationState. pageLoaded restores the saved panes, zoom and hot keys, then
 * sets the set and field indices through a one-shot timer. Each index change disables confirm and
 * postpone until _enterTimer fires. It also refreshes the description, the navigation buttons and
 * the context rectangle. Saving, cancelling, discarding and the unload prompt go through
 * App.CurrentTask, and a save checks for free isolated storage of twice the task XML size.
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
	public partial class CheckmarkVerification: System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Sets only what comes from TaskInformation here and wires the handlers. Pane visibility
		/// from App.CurrentSettings, the hot keys and the first group are applied later, in
		/// pageLoaded.
		/// </summary>
		public CheckmarkVerification()
		{
			InitializeComponent();
			// The host page attribute is read through the gsGetAttribute script function. Only a
			// value equal to bool.TrueString, ignoring case, hides the logo and the link panel and
			// shows the footer. Any other value, including null, keeps the default layout.
			if( string.Equals( ( string )HtmlPage.Window.Invoke( "gsGetAttribute", new[] { "enableCustomization" } ), bool.TrueString, StringComparison.OrdinalIgnoreCase ) ) {
				logoCanvasImage.Visibility = Visibility.Collapsed;
				logoCanvas.Height = 0;
				linkPanelBorder.Visibility = Visibility.Collapsed;
				TORLATIXFooter.Visibility = Visibility.Visible;
			}
			Loaded += new RoutedEventHandler( pageLoaded );
			// The same ShowPosponeButton flag also decides in initHotKeys whether Ctrl+Enter is
			// registered at all.
			postponeFieldButton.Visibility = App.CurrentTask.TaskInformation.ShowPosponeButton ? Visibility.Visible : Visibility.Collapsed;
			postponeAllHotKey.Visibility = App.CurrentTask.TaskInformation.ShowPosponeButton ? Visibility.Visible : Visibility.Collapsed;
			saveChangesTextBlock.Visibility = App.CurrentTask.TaskInformation.ShowSaveChangesButton ? Visibility.Visible : Visibility.Collapsed;
			sendToExceptionsTextBlock.Visibility = App.CurrentTask.TaskInformation.ShowSendToExceptionButton ? Visibility.Visible : Visibility.Collapsed;
			discardTaskTextBlock.Visibility = App.CurrentTask.TaskInformation.ShowDiscardButton ? Visibility.Visible : Visibility.Collapsed;
			// A caption or tooltip from the task replaces the XAML text only when it is non-empty.
			// An empty string keeps the default.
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
			// Both stay disabled until a group has been shown and enterTimerFired turns them on.
			confirmFieldButton.IsEnabled = false;
			postponeFieldButton.IsEnabled = false;
			// handledEventsToo is true, so hot keys still fire when a checkmark button has already
			// handled the key.
			AddHandler( KeyDownEvent, new KeyEventHandler( pageKeyDownFired ), true );
			AddHandler( KeyUpEvent, new KeyEventHandler( pageKeyUpFired ), true );
			// The panel gets the same _currentState instance that this page navigates, so both
			// work on one current group.
			_checkmarkPanel = new CheckmarkGroupPanel( _checkmarkGroupPanel, selectionModeLink, errorTextBlock, _currentState );
			_pageImageViewer = new ScalablePageImageViewer( pageImagePanelBorder, pageImageScroll,
				pageImageCanvas, wholePageImage, contextFieldRect, null, wholePageRect );
			// Subscribed after the panel, which switches the selection mode on a link click and
			// resets it on a group change, so the link text shows the mode already switched.
			selectionModeLink.MouseLeftButtonDown += new MouseButtonEventHandler( selectionModeLinkClicked );
			addLinkMouseHandlers();
			registerOnBeforeUnload();
			// currentFieldIndexChanging disables confirm and postpone. currentFieldIndexChanged
			// refreshes the page and starts _enterTimer, which turns them back on.
			_currentState.CurrentFieldIndexChanging += new EventHandler( currentFieldIndexChanging );
			_currentState.CurrentFieldIndexChanged += new EventHandler( currentFieldIndexChanged );
			// The statistics text is also filled once in pageLoaded, so it shows before the first
			// change arrives.
			App.CurrentTask.TaskStatistics.StatisticsChanged += new EventHandler( taskStatisticsChanged );
			// _enterTimer is made once and reused for every group. currentFieldIndexChanged starts
			// it and enterTimerFired stops it again, so it ticks once per group shown.
			_enterTimer.Interval = TimeSpan.FromMilliseconds( Constants.EnterTimerIntervalInMilliSeconds );
			_enterTimer.Tick += new EventHandler( enterTimerFired );
		}

		/// <summary>
		/// Gives the three text links a hover colour. The handlers recolour the sender only when it
		/// is a TextBlock.
		/// </summary>
		private void addLinkMouseHandlers()
		{
			expandPageImageTextBlock.MouseEnter += new MouseEventHandler( linkMouseEnter );
			expandPageImageTextBlock.MouseLeave += new MouseEventHandler( linkMouseLeave );
			expandTaskInfoTextBlock.MouseEnter += new MouseEventHandler( linkMouseEnter );
			expandTaskInfoTextBlock.MouseLeave += new MouseEventHandler( linkMouseLeave );
			selectionModeLink.MouseEnter += new MouseEventHandler( linkMouseEnter );
			selectionModeLink.MouseLeave += new MouseEventHandler( linkMouseLeave );
		}

		/// <summary>
		/// Until the first group is drawn, previous and next stay disabled.
		/// currentFieldIndexChanged sets them from CanMoveToPrevField and CanMoveToNextField.
		/// </summary>
		private void pageLoaded( object sender, RoutedEventArgs e )
		{
			// The help address is the server URL with the resource path appended by plain string
			// concatenation.
			helpLink.NavigateUri = new Uri( App.GetServerUrl() + StringRes.GroupHelpUrl );
			showHidePageImagePanel( App.CurrentSettings.ShowPageImagePane );
			showHideTaskInfo( App.CurrentSettings.ShowTaskInformationPane );
			changeTaskCommentPaneVisibility( App.CurrentSettings.ShowTaskCommentPane );
			prevFieldButton.IsEnabled = false;
			nextFieldButton.IsEnabled = false;
			showSelectionMode();
			fillTaskProperties();
			updateStatistics();
			selectImageZoom();
			initHotKeys();
			// As on the context page, the first group is drawn after a one-shot timer, once layout
			// has settled, so its checkmark buttons can take focus.
			startShowFieldTimer();
		}

		/// <summary>
		/// A new timer is created on each call. Its tick handler stops it and unsubscribes, so it
		/// fires exactly once.
		/// </summary>
		private void startShowFieldTimer()
		{
			DispatcherTimer timer = new DispatcherTimer();
			timer.Interval = TimeSpan.FromMilliseconds( ShowFieldTimerIntervalInMilliSeconds );
			timer.Tick += new EventHandler( showFieldTimerFired );
			timer.Start();
		}

		private void showFieldTimerFired( object sender, EventArgs e )
		{
			DispatcherTimer timer = ( DispatcherTimer )sender;
			timer.Stop();
			timer.Tick -= showFieldTimerFired;
			// The set index is set before the field index, so field 0 is taken from the first set.
			_currentState.CurrentSetIndex = 0;
			_currentState.CurrentFieldIndex = 0;
		}

		private void keyboardTextBox_Loaded( object sender, RoutedEventArgs e )
		{
			// Gives keyboard focus when the hidden text box loads, so the hot keys work without a
			// first click.
			setKeyboardFocus();
		}

		private void setKeyboardFocus()
		{
			// The plug-in must hold the browser focus before the hot keys reach the page.
			HtmlPage.Plugin.Focus();
			keyboardTextBox.Focus();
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
		/// Stores the choice in App.CurrentSettings, so pageLoaded restores it next time. The zoom
		/// label and combo box are hidden together with the image. The context rectangle is redrawn
		/// on show because showCurrentFieldContextRect does nothing while the image is collapsed.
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

		private void expandTaskInfoImage_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			showHideTaskInfo( taskInfoGrid.Visibility == Visibility.Collapsed );
		}

		private void expandTaskInfoTextBlock_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			showHideTaskInfo( taskInfoGrid.Visibility == Visibility.Collapsed );
		}

		/// <summary>
		/// Follows the same pattern as the image pane: it saves the setting and swaps the expand or
		/// collapse icon. It redraws nothing.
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
		/// The link that reopens the comment is the inverse of the pane: it is visible exactly when
		/// the pane is collapsed.
		/// </summary>
		private void changeTaskCommentPaneVisibility( bool shouldShow )
		{
			var visibility = shouldShow ? Visibility.Visible : Visibility.Collapsed;
			App.CurrentSettings.ShowTaskCommentPane = shouldShow;
			commentPanelBorder.Visibility = visibility;
			showTaskCommentPane.Visibility = visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
		}

		private void selectionModeLinkClicked( object sender, MouseButtonEventArgs e )
		{
			showSelectionMode();
		}

		/// <summary>
		/// Only reads the mode from App.CurrentSettings; this page never changes
		/// IsMultipleSelectionForCheckmarks itself.
		/// </summary>
		private void showSelectionMode()
		{
			selectionModeLink.Text = App.CurrentSettings.IsMultipleSelectionForCheckmarks ? MultipleSelectionModeCaption : SingleSelectionModeCaption;
		}

		/// <summary>
		/// Hot keys are tried in the order initHotKeys added them. The first whose OnKeyEvent
		/// returns true marks the event handled and ends the loop, so one key press triggers at
		/// most one hot key.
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

		private void pageKeyUpFired( object sender, KeyEventArgs e )
		{
			// Any key-up, not only Enter, re-arms the Enter and Ctrl+Enter handlers.
			enterKeyReleased = true;
		}

		private void initHotKeys()
		{
			// Each entry pairs a shortcut with a page element and a handler. The colour toggle
			// passes null for the element.
			hotKeys.Add( new HotKey( Shortcut.CtrlAltI, pageImageHotKey, new EventHandler( pageImageHotKeyPressed ) ) );
			hotKeys.Add( new HotKey( Shortcut.CtrlAltT, taskPropertiesHotKey, new EventHandler( taskPropertiesHotKeyPressed ) ) );
			hotKeys.Add( new HotKey( Shortcut.CtrlUp, prevScreenHotKey, new EventHandler( prevFieldHotKeyPressed ) ) );
			hotKeys.Add( new HotKey( Shortcut.CtrlDown, nextScreenHotKey, new EventHandler( nextFieldHotKeyPressed ) ) );
			hotKeys.Add( new HotKey( Shortcut.Enter, confirmAllHotKey, new EventHandler( confirmFieldHotKeyPressed ) ) );
			if( App.CurrentTask.TaskInformation.ShowPosponeButton ) {
				hotKeys.Add( new HotKey( Shortcut.CtrlEnter, postponeAllHotKey, new EventHandler( postponeFieldHotKeyPressed ) ) );
			}
			hotKeys.Add( new HotKey( Shortcut.CtrlAltC, null, new EventHandler( toggleShowColorPageImages ) ) );
		}

		private void toggleShowColorPageImages( object sender, EventArgs e )
		{
			// The colour choice applies to the whole task. The panel redraws its buttons, and the
			// page image is drawn again only if its pane is visible, after the viewer's image tag
			// is cleared.
			App.CurrentTask.PageImages.ShouldUseColorImages = !App.CurrentTask.PageImages.ShouldUseColorImages;
			_checkmarkPanel.Redraw();
			if( pageImageScroll.Visibility == Visibility.Visible ) {
				_pageImageViewer.ClearImageTag();
				showCurrentFieldContextRect();
			}
		}

		private void pageImageHotKeyPressed( object sender, EventArgs e )
		{
			showHidePageImagePanel( pageImageScroll.Visibility == Visibility.Collapsed );
		}

		private void taskPropertiesHotKeyPressed( object sender, EventArgs e )
		{
			showHideTaskInfo( taskInfoGrid.Visibility == Visibility.Collapsed );
		}

		private void prevFieldHotKeyPressed( object sender, EventArgs e )
		{
			// The hot keys check CanMoveToPrevField and CanMoveToNextField themselves. The buttons
			// rely on their IsEnabled being set from the same flags.
			if( _currentState.CanMoveToPrevField ) {
				_currentState.CurrentFieldIndex -= 1;
			}
		}

		private void nextFieldHotKeyPressed( object sender, EventArgs e )
		{
			if( _currentState.CanMoveToNextField ) {
				_currentState.CurrentFieldIndex += 1;
			}
		}

		private void confirmFieldHotKeyPressed( object sender, EventArgs e )
		{
			// One Enter press confirms at most one group; auto-repeat is ignored until a key-up.
			if( !enterKeyReleased ) {
				return;
			}
			enterKeyReleased = false;
			// Besides the key-up check, the button must already be enabled, so Enter does nothing
			// during the enter-timer delay. The group is confirmed only if CheckErrors returns
			// true.
			if( confirmFieldButton.IsEnabled && _checkmarkPanel.CheckErrors() ) {
				_currentState.ConfirmFieldAndMoveToNext();
			}
		}

		private void postponeFieldHotKeyPressed( object sender, EventArgs e )
		{
			if( !enterKeyReleased ) {
				return;
			}
			enterKeyReleased = false;
			// This reads confirmFieldButton rather than postponeFieldButton; the two are always
			// enabled and disabled together. Unlike confirm, postponing runs no CheckErrors.
			if( confirmFieldButton.IsEnabled ) {
				_currentState.PostponeFieldAndMoveToNext();
			}
		}

		private void currentFieldIndexChanging( object sender, EventArgs e )
		{
			confirmFieldButton.IsEnabled = false;
			postponeFieldButton.IsEnabled = false;
		}

		private void currentFieldIndexChanged( object sender, EventArgs e )
		{
			CheckmarkGroupObject field = _currentState.CurrentField;
			// The description is built from the group's document name and field name through a
			// fixed format string.
			descriptionTextBlock.Text = string.Format( NonLocalizedStrings.ContextFieldNameFormat, field.GetDocumentName(), field.FieldName );
			prevFieldButton.IsEnabled = _currentState.CanMoveToPrevField;
			nextFieldButton.IsEnabled = _currentState.CanMoveToNextField;
			showSelectionMode();
			showCurrentFieldContextRect();
			// Confirm and postpone come back 500 ms after the group appears, so a held Enter
			// cannot confirm a group the operator has not seen.
			_enterTimer.Start();
		}

		private void enterTimerFired( object sender, EventArgs e )
		{
			// Stopped on its first tick, so each group's delay turns the buttons on once.
			_enterTimer.Stop();
			confirmFieldButton.IsEnabled = true;
			postponeFieldButton.IsEnabled = true;
		}

		private void prevFieldButton_Click( object sender, RoutedEventArgs e )
		{
			_currentState.CurrentFieldIndex -= 1;
		}

		private void nextFieldButton_Click( object sender, RoutedEventArgs e )
		{
			_currentState.CurrentFieldIndex += 1;
		}

		private void undoButton_Click( object sender, RoutedEventArgs e )
		{
			_checkmarkPanel.Undo();
		}

		private void confirmFieldButton_Click( object sender, RoutedEventArgs e )
		{
			// A disabled button takes no clicks, so only the CheckErrors result is tested here.
			if( _checkmarkPanel.CheckErrors() ) {
				_currentState.ConfirmFieldAndMoveToNext();
			}
		}

		private void postponeFieldButton_Click( object sender, RoutedEventArgs e )
		{
			// No error check, so a group whose checkmarks fail CheckErrors can still be postponed.
			_currentState.PostponeFieldAndMoveToNext();
		}

		private void taskStatisticsChanged( object sender, EventArgs e )
		{
			updateStatistics();
		}

		private void updateStatistics()
		{
			// Reads four values from TaskStatistics into their format strings. It runs from
			// pageLoaded and from every StatisticsChanged.
			progressTextBlock.Text = string.Format( StringRes.ProgressFormat, App.CurrentTask.TaskStatistics.ProgressPercentage );
			confirmedTextBlock.Text = string.Format( StringRes.ConfirmedFormat, App.CurrentTask.TaskStatistics.ConfirmedCharacterCount );
			postponedTextBlock.Text = string.Format( StringRes.PostponedFormat, App.CurrentTask.TaskStatistics.PostponedCharacterCount );
			correctedTextBlock.Text = string.Format( StringRes.CorrectedFormat, App.CurrentTask.TaskStatistics.CorrectedCharacterCount );
		}

		private void selectImageZoom()
		{
			// Compares each item's Tag, parsed as an int, with the saved zoom percentage. If no
			// item matches, the selection is left unchanged. A changed SelectedIndex raises
			// SelectionChanged, which applies the zoom to the viewer.
			for( int i = 0; i < imageZoomComboBox.Items.Count; i++ ) {
				ComboBoxItem item = ( ComboBoxItem )imageZoomComboBox.Items[i];
				if( int.Parse( item.Tag.ToString() ) == App.CurrentSettings.PageImageZoomPercentage ) {
					imageZoomComboBox.SelectedIndex = i;
					break;
				}
			}
		}

		private void imageZoomComboBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			ComboBoxItem item = ( ComboBoxItem )imageZoomComboBox.SelectedItem;
			// Each Tag must be an integer percentage; int.Parse throws on anything else. The
			// context rectangle is redrawn at the new zoom.
			_pageImageViewer.ChangeZoom( int.Parse( item.Tag.ToString() ) );
			showCurrentFieldContextRect();
		}

		private void showCurrentFieldContextRect()
		{
			// Does nothing while the image pane is collapsed, which is why every path that shows
			// the pane calls this again.
			if( pageImageScroll.Visibility == Visibility.Visible ) {
				// The group's first context rectangle is its region on the page.
				ObjectRectangle rect = _currentState.CurrentField.ContextRectangles[ 0 ];
				_pageImageViewer.Draw( rect.PageId, rect.Coordinates, rect.Coordinates );
			}
		}

		private void pageImagePanelBorder_SizeChanged( object sender, SizeChangedEventArgs e )
		{
			// Keeps the scroll area 30 px narrower than its border whenever the border resizes.
			pageImageScroll.Width = pageImagePanelBorder.ActualWidth - 30;
		}

		private void fillTaskProperties()
		{
			operatorTextBlock.Text = string.Format( StringRes.OperatorFormat, App.CurrentTask.TaskInformation.UserName );
			projectTextBlock.Text = string.Format( StringRes.ProjectFormat, App.CurrentTask.TaskInformation.ProjectName );
			batchTextBlock.Text = string.Format( StringRes.BatchFormat, App.CurrentTask.TaskInformation.BatchName );
			// With no task comment, the prompt is blanked, so it does not appear with nothing
			// after it.
			taskCommentPromptTextBlock.Text = string.IsNullOrEmpty( App.CurrentTask.TaskInformation.TaskComment ) ? "" : StringRes.TaskCommentPrompt;
			taskCommentTextBlock.Text = App.CurrentTask.TaskInformation.TaskComment;
			commentTextBlock.Text = string.Format( StringRes.TaskCommentFormat, App.CurrentTask.TaskInformation.TaskComment );
		}

		private void saveChangesTextBlock_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			try {
				// For example, with XmlSize at 40,000 bytes, 80,000 bytes must be free. If only
				// 50,000 are free, the quota is raised to Quota plus 80,000. IncreaseQuotaTo asks
				// the user and is allowed only from a user-initiated handler such as this click.
				using( IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication() ) {
					// Saving needs free space of twice the task XML size; if that is short, the
					// quota is raised by as much, and nothing is saved if the user declines.
					if( isolatedStorage.AvailableFreeSpace < 2 * App.CurrentTask.XmlSize ) {
						if( isolatedStorage.IncreaseQuotaTo( isolatedStorage.Quota + 2 * App.CurrentTask.XmlSize ) ) {
							App.CurrentTask.SaveXmlToIsolatedStorage( isolatedStorage );
							MessageBoxChildWindow changesSavedMessageBox = new MessageBoxChildWindow( StringRes.ChangesSaved );
							changesSavedMessageBox.Show();
						} else {
							MessageBoxChildWindow localStorageCancelledMessageBox = new MessageBoxChildWindow( StringRes.LocalStorageQuotaCancel );
							localStorageCancelledMessageBox.Show();
						}
					} else {
						App.CurrentTask.SaveXmlToIsolatedStorage( isolatedStorage );
						MessageBoxChildWindow changesSavedMessageBox = new MessageBoxChildWindow( StringRes.ChangesSaved );
						changesSavedMessageBox.Show();
					}
				}
			} catch( Exception ex ) {
				// The message lists the exception's message, type and stack trace. Only one level
				// of inner exception is appended.
				string saveError = StringRes.LocalStorageError + Environment.NewLine + StringRes.Exception + Environment.NewLine + StringRes.ExceptionMessage
					+ ex.Message + Environment.NewLine + StringRes.ExceptionType + ex.GetType().Name + Environment.NewLine + StringRes.ExceptionStackTrace + Environment.NewLine + ex.StackTrace;
				if( ex.InnerException != null ) {
					saveError += Environment.NewLine + StringRes.InnerException + Environment.NewLine + StringRes.ExceptionMessage + ex.InnerException.Message
						+ Environment.NewLine + StringRes.ExceptionType + ex.InnerException.GetType().Name + Environment.NewLine + StringRes.ExceptionStackTrace + Environment.NewLine + ex.InnerException.StackTrace;
				}
				MessageBox.Show( saveError, StringRes.MessageBoxCaption, MessageBoxButton.OK );
			}
		}

		private void cancelTaskTextBlock_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			// The prompt's Result is read when the window closes. Any result other than the two
			// save choices leaves the task as it is.
			CancelPromptChildWindow cancelPrompt = new CancelPromptChildWindow();
			cancelPrompt.Closed += new EventHandler( cancelPrompt_Closed );
			cancelPrompt.Show();
		}

		private void cancelPrompt_Closed( object sender, EventArgs e )
		{
			CancelPromptChildWindow cancelPrompt = ( CancelPromptChildWindow )sender;
			switch( cancelPrompt.Result ) {
				case CancelPromptResult.SaveChanges:
					App.CurrentTask.SaveChangesAndCancelTask();
					break;
				case CancelPromptResult.DoNotSaveChanges:
					App.CurrentTask.Cancel();
					break;
				default: // don't do anything
					break;
			}
		}

		private void sendToExceptionsTextBlock_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			// Sends the task at once, with no prompt.
			App.CurrentTask.SendToExceptions();
		}

		private void techSupportTextBlock_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			HtmlPage.Window.Navigate( new Uri( StringRes.TechSupportUrl ), "_blank" );
		}

		[ScriptableMember]
		public string OnBeforeUnload()
		{
			// An empty string means no prompt, because the script set up in registerOnBeforeUnload
			// returns only non-empty results. Otherwise the task is saved if there is room, and
			// the prompt names the storage error when saving failed.
			if( !App.CurrentTask.ShouldConfirmExit ) {
				return "";
			}
			string saveError = "";
			try {
				using( IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication() ) {
					// The quota cannot be raised during unload, so the save only happens if space
					// already suffices.
					if( isolatedStorage.AvailableFreeSpace >= 2 * App.CurrentTask.XmlSize ) {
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

		private void registerOnBeforeUnload()
		{
			// Chrome and Firefox get the application's own beforeunload hook instead (App).
			if( HtmlPage.BrowserInformation.UserAgent.IndexOf( "Chrome/" ) != -1 || HtmlPage.BrowserInformation.UserAgent.IndexOf( "Firefox/" ) != -1 ) {
				return;
			}

			// Registers this page under ScriptableObjectName, so the script reaches OnBeforeUnload
			// as Content.CheckmarkVerificationPage on the plug-in element found by its Id. The
			// doubled braces are literal braces inside the format string.
			HtmlPage.RegisterScriptableObject( ScriptableObjectName, this );
			string slAppID = HtmlPage.Plugin.Id;
			HtmlPage.Window.Eval( string.Format(
@"window.onbeforeunload = function() {{
					var silverlightApp = document.getElementById('{0}');
					var result = silverlightApp.Content.{1}.OnBeforeUnload();
					if(result.length > 0)
						return result;
				}}", slAppID, ScriptableObjectName ) );
		}

		[ScriptableMember]
		public bool ShouldConfirm()
		{
			// Returns the flag and clears it, so a second call returns false until
			// ShouldConfirmExit is set again.
			bool prev = App.CurrentTask.ShouldConfirmExit;
			App.CurrentTask.ShouldConfirmExit = false;
			return prev;
		}

#region ScrollViewer Handlers
		private void rootScroll_MouseWheel( object sender, MouseWheelEventArgs e )
		{
			// Marks every wheel event on the outer scroll as handled. The checkmark list scrolls
			// through its own handler instead.
			e.Handled = true;
		}

		private void checkmarkScroll_MouseWheel( object sender, MouseWheelEventArgs e )
		{
			Tools.MouseWheelScrolling( checkmarkScroll, e );
		}
#endregion ScrollViewer Handlers

		private const int ShowFieldTimerIntervalInMilliSeconds = 300;
		private const string SingleSelectionModeCaption = "Single selection";
		private const string MultipleSelectionModeCaption = "Multiple selection";
		/// <summary>
		/// Public, because the unload script addresses this page under this name.
		/// </summary>
		public const string ScriptableObjectName = "CheckmarkVerificationPage";

		private CheckmarkGroupPanel _checkmarkPanel;
		private ScalablePageImageViewer _pageImageViewer;
		private CheckmarkVerificationState _currentState = new CheckmarkVerificationState();
		private DispatcherTimer _enterTimer = new DispatcherTimer();
		private List<HotKey> hotKeys = new List<HotKey>();
		/// <summary>
		/// Starts true, so the first Enter after loading is accepted.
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

		private void settingsLinkClicked( object sender, MouseButtonEventArgs e )
		{
			// The settings dialog runs without blocking. Its values are applied only when it
			// closes.
			SettingsChildWindow settingsChildWindow = new SettingsChildWindow();
			settingsChildWindow.Closed += new EventHandler( settingsWindowClosed );
			settingsChildWindow.Show();
		}

		private void settingsWindowClosed( object sender, EventArgs e )
		{
			SettingsChildWindow settingsChildWindow = ( SettingsChildWindow )sender;
			// Only an OK result, DialogResult true, copies the settings and redraws. False or null
			// changes nothing.
			if( settingsChildWindow.DialogResult == true ) {
				App.CurrentTask.PageImages.ShouldUseColorImages = settingsChildWindow.ShouldUseColorImages;
				App.CurrentSettings.ShouldSaveSelectionModeForCheckmarks = settingsChildWindow.ShouldSaveSelectionModeForCheckmarks;
				App.CurrentSettings.SelectFirstUncertainCharacter = settingsChildWindow.SelectFirstUncertainCharacter;
				App.CurrentSettings.SelectWholeFieldText = settingsChildWindow.SelectWholeFieldText;
				_checkmarkPanel.Redraw();
				if( pageImageScroll.Visibility == Visibility.Visible ) {
					_pageImageViewer.ClearImageTag();
					showCurrentFieldContextRect();
				}
			}
		}

		private void discardTaskTextBlock_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			// The task is discarded only when the prompt closes with DialogResult true.
			DiscardPromptChildWindow discardPromptCW = new DiscardPromptChildWindow();
			discardPromptCW.Closed += new EventHandler( discardPromptClosed );
			discardPromptCW.Show();
		}

		private void discardPromptClosed( object sender, EventArgs e )
		{
			DiscardPromptChildWindow discardPrompt = ( DiscardPromptChildWindow )sender;
			if( discardPrompt.DialogResult == true ) {
				App.CurrentTask.Discard();
			}
		}
	}
}
