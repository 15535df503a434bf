/*
 * Runs the group verification screen. A grid of symbols from one group set is checked and
 * corrected through the keyboard, with an optional page image of the active symbol. The
 * constructor builds the GroupVerificationTable and a ScalablePageImageViewer, and the Loaded
 * handler fills the panes and registers the hot keys. From then on, table events and key presses
 * flow back here to update buttons, statistics and the page image. Redraws after size changes and
 * scrolls to the active symbol are only flagged, and a repeating timer carries them out, so bursts
 * of events cost one update per tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Browser;
using System.IO.IsolatedStorage;
using System.Windows.Threading;
using Torlatix.WelleLia.WebStations.DataVerification.Resources;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public partial class GroupVerification : UserControl
	{
		/// <summary>
		/// Name used by RegisterScriptableObject and inside the injected onbeforeunload script to
		/// reach OnBeforeUnload, so both must use the same value.
		/// </summary>
		public const string ScriptableObjectName = "GroupVerificationPage";

		/// <summary>
		/// Owns the grid of symbols; almost every action here delegates to it, and its events drive
		/// the button states and the page image.
		/// </summary>
		GroupVerificationTable symbolTable;
		ScalablePageImageViewer pageImageViewer;
		/// <summary>
		/// Repeating timer that consumes needRedrawTable and needScrollToActiveSymbol; it is
		/// stopped when the symbol table unloads.
		/// </summary>
		DispatcherTimer updateTimer = new DispatcherTimer();
		
		/// <summary>
		/// Set by size and active-symbol changes and cleared by the update timer tick, so several
		/// events within one interval collapse into a single redraw or scroll.
		/// </summary>
		bool needRedrawTable;
		bool needScrollToActiveSymbol;
		
		/// <summary>
		/// Guards the Enter-family hot keys: they set it false and only a KeyUp on the root grid
		/// sets it back, so a held key with auto-repeat acts once.
		/// </summary>
		bool enterKeyReleased = true;
		/// <summary>
		/// Checked in list order on every KeyDown; filled once the control has loaded.
		/// </summary>
		List<HotKey> hotKeys = new List<HotKey>();
		/// <summary>
		/// One-shot delay after all symbol images of a screen are shown, before the confirm and
		/// postpone buttons are enabled again.
		/// </summary>
		DispatcherTimer delayedEnterTimer = new DispatcherTimer();

		public GroupVerification()
		{
			InitializeComponent();

			// Asks a script function on the host page for the customization attribute; only a
			// case-insensitive "True" switches to the customized header and footer, and any other
			// value or null keeps the default layout.
			if (string.Equals((string)HtmlPage.Window.Invoke("gsGetAttribute", new object[] { "enableCustomization" }), bool.TrueString, StringComparison.InvariantCultureIgnoreCase))
			{
				logoCanvasImage.Visibility = Visibility.Collapsed;
				logoCanvas.Height = 0;
				linkPanelBorder.Visibility = Visibility.Collapsed;
				TORLATIXFooter.Visibility = Visibility.Visible;
			}

			// Each optional action is shown or collapsed from the task information; captions and
			// tooltips below are replaced only when the task supplies a non-empty value.
			postponeAllButton.Visibility = App.CurrentTask.TaskInformation.ShowPosponeButton ? Visibility.Visible : Visibility.Collapsed;
			postponeAllHotKey.Visibility = App.CurrentTask.TaskInformation.ShowPosponeButton ? Visibility.Visible : Visibility.Collapsed;
			saveChangesTextBlock.Visibility = App.CurrentTask.TaskInformation.ShowSaveChangesButton ? Visibility.Visible : Visibility.Collapsed;
			sendToExceptionsTextBlock.Visibility = App.CurrentTask.TaskInformation.ShowSendToExceptionButton ? Visibility.Visible : Visibility.Collapsed;
			discardTaskTextBlock.Visibility = App.CurrentTask.TaskInformation.ShowDiscardButton ? Visibility.Visible : Visibility.Collapsed;
			if (!string.IsNullOrEmpty(App.CurrentTask.TaskInformation.DiscardButtonCaption))
				discardTaskTextBlock.Text = App.CurrentTask.TaskInformation.DiscardButtonCaption;
			if (!string.IsNullOrEmpty(App.CurrentTask.TaskInformation.DiscardButtonToolTip))
				discardTaskTextBlock.SetValue(ToolTipService.ToolTipProperty, App.CurrentTask.TaskInformation.DiscardButtonToolTip);
			if (!string.IsNullOrEmpty(App.CurrentTask.TaskInformation.RejectButtonCaption))
				cancelTaskTextBlock.Text = App.CurrentTask.TaskInformation.RejectButtonCaption;
			if (!string.IsNullOrEmpty(App.CurrentTask.TaskInformation.RejectButtonToolTip))
				cancelTaskTextBlock.SetValue(ToolTipService.ToolTipProperty, App.CurrentTask.TaskInformation.RejectButtonToolTip);

			addEventHandlers();

			App.CurrentTask.TaskStatistics.StatisticsChanged += CurrentTask_StatisticsChanged;

			addLinkMouseHandlers();

			initSymbolTable();

			registerOnBeforeUnload();

			// Created after the symbol table so both exist before Loaded fires and before any
			// handler that draws the page image runs.
			pageImageViewer = new ScalablePageImageViewer(pageImagePanelBorder, pageImageScroll, pageImageCanvas, wholePageImage, contextFieldRect, symbolHighlight, wholePageRect);
			// The delayed Enter timer is configured here but only started by the
			// AllSymbolImagesShown event.
			delayedEnterTimer.Stop();
			delayedEnterTimer.Tick += delayedEnterTimer_Tick;
			delayedEnterTimer.Interval = TimeSpan.FromMilliseconds(Constants.EnterTimerIntervalInMilliSeconds);
		}

		void addEventHandlers()
		{
			Loaded += new RoutedEventHandler(GroupVerification_Loaded);
			MouseLeftButtonDown += new MouseButtonEventHandler(GroupVerification_MouseLeftButtonDown);
			MouseMove += new MouseEventHandler(GroupVerification_MouseMove);
		}

		void addLinkMouseHandlers()
		{
			expandPageImageTextBlock.MouseEnter += linkMouseEnter;
			expandPageImageTextBlock.MouseLeave += linkMouseLeave;
			expandTaskInfoTextBlock.MouseEnter += linkMouseEnter;
			expandTaskInfoTextBlock.MouseLeave += linkMouseLeave;
		}

		void GroupVerification_Loaded(object sender, RoutedEventArgs e)
		{
			// The help link is built from the server URL at load time rather than in the
			// constructor.
			helpLink.NavigateUri = new Uri(App.GetServerUrl() + StringRes.GroupHelpUrl);

			showHidePageImagePanel(App.CurrentSettings.ShowPageImagePane);
			showHideTaskInfo(App.CurrentSettings.ShowTaskInformationPane);
			changeTaskCommentPaneVisibility(App.CurrentSettings.ShowTaskCommentPane);
			// Confirm and postpone stay disabled until the table reports that all symbol images
			// are shown and the delay timer has ticked.
			confirmAllButton.IsEnabled = false;
			postponeAllButton.IsEnabled = false;
			showSetDescription(App.CurrentTask.GroupSets[symbolTable.CurrentSetIndex]);
			fillTaskProperties();
			updateStatistics();
			selectImageZoom();
			// Hot keys are registered only once the control is loaded, so key presses before that
			// match nothing.
			initHotKeys();
			initUpdateTimer();
		}

		void initUpdateTimer()
		{
			updateTimer.Interval = TimeSpan.FromMilliseconds(Constants.UpdateTimerInterval);
			updateTimer.Tick += updateTimer_Tick;
			updateTimer.Start();
		}

		void updateTimer_Tick(object sender, EventArgs e)
		{
			if (needRedrawTable)
			{
				needRedrawTable = false;

				// Leaves a 20-pixel margin on each axis; a non-positive height yields a 0 by 0
				// table.
				double availableSymbolPanelHeight = symbolPanelBorder.ActualHeight - 20;
				double availableSymbolPanelWidth = symbolPanelBorder.ActualWidth - 20;
				if (availableSymbolPanelHeight <= 0)
					symbolTable.SetTableSize(0, 0);
				else
				{
					// Converts the available space into a cell count at 70 pixels per cell,
					// height-derived count first and width-derived second. For example, a 600 by
					// 740 border gives 580 and 700, so SetTableSize(8, 10).
					int availableHeight = (int)(availableSymbolPanelHeight - 20 + 20);
					int availableWidth = (int)(availableSymbolPanelWidth - 20 + 20 - 8 - 12);

					symbolTable.SetTableSize(availableHeight / 70, availableWidth / 70);
				}
			}

			if (needScrollToActiveSymbol)
			{
				needScrollToActiveSymbol = false;
				// Scrolling to the active symbol is deferred to this tick, so rapid cursor
				// movement redraws the page image at most once per interval.
				showActiveSymbolInPageImage();
			}
		}

		void symbolPanelBorder_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Only flags the redraw; the update timer does the sizing so that a drag-resize is not
			// recomputed on every event.
			needRedrawTable = true;
			setKeyboardFocus();
		}

		void expandPageImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			showHidePageImagePanel(pageImageScroll.Visibility == Visibility.Collapsed);
		}

		void expandPageImageTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			showHidePageImagePanel(pageImageScroll.Visibility == Visibility.Collapsed);
		}

		/// <summary>
		/// Stores the choice in the settings, swaps the expand or collapse icon, and shows or hides
		/// the zoom controls with the image. When shown, it draws the active symbol at once,
		/// because updates made while the pane was hidden were skipped.
		/// </summary>
		void showHidePageImagePanel(bool show)
		{
			App.CurrentSettings.ShowPageImagePane = show;
			expandPageImage.Source = new BitmapImage(new Uri(show ? Constants.CollapseImagePath : Constants.ExpandImagePath, UriKind.Relative));
			pageImageScroll.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
			imageZoomTextBlock.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
			imageZoomComboBox.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
			if (show)
				showActiveSymbolInPageImage();
		}

		void expandTaskInfoImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			showHideTaskInfo(taskInfoGrid.Visibility == Visibility.Collapsed);
		}

		void expandTaskInfoTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			showHideTaskInfo(taskInfoGrid.Visibility == Visibility.Collapsed);
		}

		/// <summary>
		/// Persists the pane state in the settings and swaps the icon; unlike the page image pane,
		/// no redraw is needed.
		/// </summary>
		void showHideTaskInfo(bool show)
		{
			App.CurrentSettings.ShowTaskInformationPane = show;
			expandTaskInfoImage.Source = new BitmapImage(new Uri(show ? Constants.CollapseImagePath : Constants.ExpandImagePath, UriKind.Relative));
			taskInfoGrid.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
		}

		void closeCommentButton_Click(object sender, RoutedEventArgs e)
		{
			changeTaskCommentPaneVisibility(false);
		}

		void showTaskCommentPane_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			changeTaskCommentPaneVisibility(true);
		}

		/// <summary>
		/// The comment pane and its show link are mutually exclusive: exactly one of them is
		/// visible.
		/// </summary>
		private void changeTaskCommentPaneVisibility(Boolean shouldShow)
		{
			Visibility visibility = shouldShow ? Visibility.Visible : Visibility.Collapsed;
			App.CurrentSettings.ShowTaskCommentPane = shouldShow;
			commentPanelBorder.Visibility = visibility;
			showTaskCommentPane.Visibility = visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
		}

		void GroupVerification_MouseMove(object sender, MouseEventArgs e)
		{
			// Any mouse movement on the control dismisses the active symbol tooltip, such as the
			// one opened with F2.
			symbolTable.HideActiveSymbolToolTip();
		}

		void GroupVerification_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			symbolTable.HideActiveSymbolToolTip();
			setKeyboardFocus();
		}

		void keyboardTextBox_Loaded(object sender, RoutedEventArgs e)
		{
			setKeyboardFocus();
		}

		void setKeyboardFocus()
		{
			// Gives the plugin browser focus before focusing the text box, so typed characters
			// reach keyboardTextBox.
			HtmlPage.Plugin.Focus();
			keyboardTextBox.Focus();
		}

		void keyboardTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Each typed text is sent as a correction of the active symbol and the box is cleared.
			// Clearing fires TextChanged again with an empty string, which this check ignores.
			if (!string.IsNullOrEmpty(keyboardTextBox.Text))
			{
				symbolTable.CorrectActiveSymbol(keyboardTextBox.Text);
				keyboardTextBox.Text = "";
			}
		}

		private void rootGrid_KeyUp(object sender, KeyEventArgs e)
		{
			// Any key release re-arms the Enter-family hot keys.
			enterKeyReleased = true;
		}

		private void rootGrid_KeyDown(object sender, KeyEventArgs e)
		{
			symbolTable.HideActiveSymbolToolTip();

			ModifierKeys modifierKeys = Keyboard.Modifiers;
			// The first hot key whose OnKeyEvent returns true consumes the key and ends the loop,
			// so list order decides which handler wins if two accept the same key.
			foreach (var hotKey in hotKeys)
				if (hotKey.OnKeyEvent(e.Key, modifierKeys))
				{
					e.Handled = true;
					return;
				}

			// Unmatched keys move focus back to the text box and stay unhandled, so they arrive as
			// text input and become corrections.
			setKeyboardFocus();
			e.Handled = false;
		}

		void initHotKeys()
		{
			// Entries with a second argument of null have no visible hint element; the others pass
			// the element that shows their shortcut.
			hotKeys.Add(new HotKey(Shortcut.CtrlAltI, pageImageHotKey, pageImageHotKeyPressed));
			hotKeys.Add(new HotKey(Shortcut.CtrlUp, prevScreenHotKey, prevScreenHotKeyPressed));
			hotKeys.Add(new HotKey(Shortcut.CtrlDown, nextScreenHotKey, nextScreenHotKeyPressed));
			hotKeys.Add(new HotKey(Shortcut.Home, null, moveToBeginningHotKeyPressed));
			hotKeys.Add(new HotKey(Shortcut.End, null, moveToEndHotKeyPressed));
			hotKeys.Add(new HotKey(Shortcut.F2, null, showTooltipHotKeyPressed));
			hotKeys.Add(new HotKey(Shortcut.Space, null, toggleCellStateHotKeyPressed));
			hotKeys.Add(new HotKey(Shortcut.Enter, confirmAllHotKey, confirmAllHotKeyPressed));
			// Ctrl+Enter for postpone exists only when the task shows the postpone button, so it
			// cannot act while the button is hidden.
			if (App.CurrentTask.TaskInformation.ShowPosponeButton) {
				hotKeys.Add(new HotKey(Shortcut.CtrlEnter, postponeAllHotKey, postponeAllHotKeyPressed));
			}
			hotKeys.Add(new HotKey(Shortcut.ShiftEnter, null, confirmCharacterHotKeyPressed));
			hotKeys.Add(new HotKey(Shortcut.Delete, null, deleteCharacterHotKeyPressed));
			hotKeys.Add(new HotKey(Shortcut.Left, null, moveLeftHotKeyPressed));
			hotKeys.Add(new HotKey(Shortcut.Right, null, moveRightHotKeyPressed));
			hotKeys.Add(new HotKey(Shortcut.Up, null, moveUpHotKeyPressed));
			hotKeys.Add(new HotKey(Shortcut.Down, null, moveDownHotKeyPressed));
			hotKeys.Add(new HotKey(Shortcut.CtrlAltT, taskPropertiesHotKey, taskPropertiesHotKeyPressed));
			hotKeys.Add(new HotKey(Shortcut.CtrlAltC, null, toggleShowColorPageImages));
		}

		private void toggleShowColorPageImages(object sender, EventArgs e)
		{
			symbolTable.HideActiveSymbolToolTip();
			// Flips the color setting, then redraws the table and, if the pane is visible, clears
			// the viewer's image tag and draws the active symbol again.
			App.CurrentTask.PageImages.ShouldUseColorImages = !App.CurrentTask.PageImages.ShouldUseColorImages;
			symbolTable.Redraw();
			if (pageImageScroll.Visibility == Visibility.Visible)
			{
				pageImageViewer.ClearImageTag();
				showActiveSymbolInPageImage();
			}
		}

		void pageImageHotKeyPressed(object sender, EventArgs e)
		{
			showHidePageImagePanel(pageImageScroll.Visibility == Visibility.Collapsed);
		}

		void taskPropertiesHotKeyPressed(object sender, EventArgs e)
		{
			showHideTaskInfo(taskInfoGrid.Visibility == Visibility.Collapsed);
		}

		void prevScreenHotKeyPressed(object sender, EventArgs e)
		{
			// Mirrors the enabled state of the previous-screen button, so the hot key does nothing
			// where the button would be disabled.
			if (symbolTable.IsPrevScreenEnabled)
				symbolTable.MoveToPrevScreen();
		}

		void nextScreenHotKeyPressed(object sender, EventArgs e)
		{
			// Moving forward is allowed only when the current screen is complete, the same
			// condition that enables the next-screen button.
			if (symbolTable.IsScreenComplete)
				symbolTable.MoveToNextScreen();
		}
		void moveToBeginningHotKeyPressed(object sender, EventArgs e)
		{
			symbolTable.MoveToBeginning();
		}

		void moveToEndHotKeyPressed(object sender, EventArgs e)
		{
			symbolTable.MoveToEnd();
		}

		void showTooltipHotKeyPressed(object sender, EventArgs e)
		{
			symbolTable.ShowActiveSymbolToolTip();
		}

		void toggleCellStateHotKeyPressed(object sender, EventArgs e)
		{
			symbolTable.ToggleActiveSymbolState();
		}

		void confirmAllHotKeyPressed(object sender, EventArgs e)
		{
			// Acts only on the first press until the key is released, then also requires the
			// confirm button to be enabled, so Enter is ignored during the delay after a screen
			// change.
			if (!enterKeyReleased)
				return;
			enterKeyReleased = false;

			if (confirmAllButton.IsEnabled)
			{
				symbolTable.HideActiveSymbolToolTip();
				symbolTable.ConfirmScreenAndMoveToNext();
			}
		}

		void postponeAllHotKeyPressed(object sender, EventArgs e)
		{
			if (!enterKeyReleased)
				return;
			enterKeyReleased = false;

			// Postpone is gated on confirmAllButton, which is enabled and disabled together with
			// postponeAllButton.
			if (confirmAllButton.IsEnabled)
			{
				symbolTable.HideActiveSymbolToolTip();
				symbolTable.PostponeScreenAndMoveToNext();
			}
		}

		void confirmCharacterHotKeyPressed(object sender, EventArgs e)
		{
			if (!enterKeyReleased)
				return;
			enterKeyReleased = false;

			// Shift+Enter confirms only the active symbol, under the same release and enabled
			// checks as the screen-level actions.
			if (confirmAllButton.IsEnabled)
				symbolTable.ConfirmActiveSymbol();
		}

		void deleteCharacterHotKeyPressed(object sender, EventArgs e)
		{
			if (symbolTable.CanDeleteActiveSymbol())
				symbolTable.DeleteActiveSymbol();
		}

		void moveLeftHotKeyPressed(object sender, EventArgs e)
		{
			symbolTable.ActiveSymbolIndex--;
		}

		void moveRightHotKeyPressed(object sender, EventArgs e)
		{
			symbolTable.ActiveSymbolIndex++;
		}

		void moveUpHotKeyPressed(object sender, EventArgs e)
		{
			// Moving up or down shifts the index by one row. For example, with 10 columns, index
			// 23 becomes 13 going up and 33 going down.
			symbolTable.ActiveSymbolIndex -= symbolTable.ColumnCount;
		}

		void moveDownHotKeyPressed(object sender, EventArgs e)
		{
			symbolTable.ActiveSymbolIndex += symbolTable.ColumnCount;
		}

		void initSymbolTable()
		{
			// The table draws into symbolCanvas; all of its state changes reach this control only
			// through the events subscribed below.
			symbolTable = new GroupVerificationTable(symbolCanvas);
			symbolTable.ActiveSymbolIndexChanged += symbolTable_ActiveSymbolChanged;
			symbolTable.ScreenCompletenessChanged += symbolTable_CompletenessChanged;
			symbolTable.FirstSymbolIndexChanging += symbolTable_FirstSymbolChanging;
			symbolTable.FirstSymbolIndexChanged += symbolTable_FirstSymbolChanged;
			symbolTable.PrevScreenEnabledChanged += symbolTable_PrevScreenEnabledChanged;
			symbolTable.CurrentSetIndexChanged += symbolTable_SetChanged;
			symbolTable.AllSymbolImagesShown += symbolTable_SymbolImagesLoaded;
			symbolTable.Unloaded += symbolTable_Unload;
		}

		void symbolTable_FirstSymbolChanging(object sender, EventArgs e)
		{
			// A screen change starts here: both screen actions are disabled until the new screen's
			// images are shown.
			confirmAllButton.IsEnabled = false;
			postponeAllButton.IsEnabled = false;
		}

		void symbolTable_SymbolImagesLoaded(object sender, EventArgs e)
		{
			// Starts the delay; its tick re-enables the screen actions and then stops the timer,
			// so it fires once per screen.
			delayedEnterTimer.Start();
		}

		void delayedEnterTimer_Tick(object sender, EventArgs e)
		{
			delayedEnterTimer.Stop();
			confirmAllButton.IsEnabled = true;
			postponeAllButton.IsEnabled = true;
		}

		void symbolTable_ActiveSymbolChanged(object sender, EventArgs e)
		{
			// Only flags the scroll, which the update timer performs later.
			needScrollToActiveSymbol = true;
		}

		void symbolTable_FirstSymbolChanged(object sender, EventArgs e)
		{
			// A new first symbol means a new screen, so the page image is drawn at once instead of
			// waiting for the update timer.
			showActiveSymbolInPageImage();
		}

		void CurrentTask_StatisticsChanged(object sender, EventArgs e)
		{
			updateStatistics();
		}

		void updateStatistics()
		{
			// Called once at load and then on every StatisticsChanged event of the task.
			progressTextBlock.Text = string.Format(StringRes.ProgressFormat, App.CurrentTask.TaskStatistics.ProgressPercentage);
			confirmedTextBlock.Text = string.Format(StringRes.ConfirmedFormat, App.CurrentTask.TaskStatistics.ConfirmedCharacterCount);
			postponedTextBlock.Text = string.Format(StringRes.PostponedFormat, App.CurrentTask.TaskStatistics.PostponedCharacterCount);
			correctedTextBlock.Text = string.Format(StringRes.CorrectedFormat, App.CurrentTask.TaskStatistics.CorrectedCharacterCount);
		}

		void symbolTable_SetChanged(object sender, EventArgs e)
		{
			showSetDescription(App.CurrentTask.GroupSets[symbolTable.CurrentSetIndex]);
		}

		void showSetDescription(GroupVerificationSet currentSet)
		{
			descriptionTextBlock.Text = currentSet.Description;

			// Checkmark values are shown as a large checked or unchecked image and any other value
			// as large text, with exactly one of the two elements visible.
			if (currentSet.OriginalSymbolValue == Constants.CheckedSymbol || currentSet.OriginalSymbolValue == Constants.UncheckedSymbol)
			{
				bigSymbolTextBlock.Text = "";
				bigSymbolTextBlock.Visibility = Visibility.Collapsed;
				string uriString = currentSet.OriginalSymbolValue == Constants.CheckedSymbol ? "Images/BigCheckedCheckmark.png" : "Images/BigUncheckedCheckmark.png";
				bigSymbolImage.Source = new BitmapImage(new Uri(uriString, UriKind.Relative));
				bigSymbolImage.Visibility = Visibility.Visible;
			}
			else
			{
				bigSymbolImage.Visibility = Visibility.Collapsed;
				bigSymbolTextBlock.Text = currentSet.OriginalSymbolValue;
				bigSymbolTextBlock.Visibility = Visibility.Visible;
			}
		}

		void confirmAllButton_Click(object sender, RoutedEventArgs e)
		{
			symbolTable.HideActiveSymbolToolTip();
			symbolTable.ConfirmScreenAndMoveToNext();
		}

		void postponeAllButton_Click(object sender, RoutedEventArgs e)
		{
			symbolTable.HideActiveSymbolToolTip();
			symbolTable.PostponeScreenAndMoveToNext();
		}

		void prevScreenButton_Click(object sender, RoutedEventArgs e)
		{
			symbolTable.MoveToPrevScreen();
		}

		void nextScreenButton_Click(object sender, RoutedEventArgs e)
		{
			symbolTable.MoveToNextScreen();
		}

		void symbolTable_PrevScreenEnabledChanged(object sender, EventArgs e)
		{
			prevScreenButton.IsEnabled = symbolTable.IsPrevScreenEnabled;
		}

		void symbolTable_CompletenessChanged(object sender, EventArgs e)
		{
			nextScreenButton.IsEnabled = symbolTable.IsScreenComplete;
		}

		/// <summary>
		/// Selects the zoom item whose numeric Tag equals the saved zoom percentage; if none
		/// matches, the selection is left as it is. A non-numeric Tag makes int.Parse throw.
		/// </summary>
		void selectImageZoom()
		{
			for (int i = 0; i < imageZoomComboBox.Items.Count; ++i)
			{
				ComboBoxItem cbi = (ComboBoxItem)imageZoomComboBox.Items[i];
				if (int.Parse(cbi.Tag.ToString()) == App.CurrentSettings.PageImageZoomPercentage)
				{
					imageZoomComboBox.SelectedIndex = i;
					break;
				}
			}
		}

		void imageZoomComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBoxItem cbi = (ComboBoxItem)imageZoomComboBox.SelectedItem;
			// Applies the zoom from the selected item's Tag and draws the active symbol again at
			// the new scale.
			pageImageViewer.ChangeZoom(int.Parse(cbi.Tag.ToString()));
			showActiveSymbolInPageImage();
		}

		void showActiveSymbolInPageImage()
		{
			// Draws only when the pane is visible and the active index lies inside the current
			// set's symbols, so an index of -1 or one past the end draws nothing.
			if (pageImageScroll.Visibility == Visibility.Visible && symbolTable.ActiveSymbolIndex >= 0 && symbolTable.ActiveSymbolIndex < App.CurrentTask.GroupSets[symbolTable.CurrentSetIndex].Symbols.Count)
			{
				GroupVerificationObject symbol = App.CurrentTask.GroupSets[symbolTable.CurrentSetIndex].Symbols[symbolTable.ActiveSymbolIndex];
				pageImageViewer.Draw(symbol.PageId, symbol.ContextRect, symbol.SymbolRect);
			}
		}

		void pageImagePanelBorder_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Keeps 15 pixels on each side, so a 400-pixel border gives a 370-pixel scroll viewer.
			pageImageScroll.Width = pageImagePanelBorder.ActualWidth - 2 * 15;
		}

		void fillTaskProperties()
		{
			operatorTextBlock.Text = string.Format(StringRes.OperatorFormat, App.CurrentTask.TaskInformation.UserName);
			projectTextBlock.Text = string.Format(StringRes.ProjectFormat, App.CurrentTask.TaskInformation.ProjectName);
			batchTextBlock.Text = string.Format(StringRes.BatchFormat, App.CurrentTask.TaskInformation.BatchName);
			// The comment prompt is blanked when the task has no comment, leaving only the
			// formatted text.
			taskCommentPromptTextBlock.Text = String.IsNullOrEmpty(App.CurrentTask.TaskInformation.TaskComment) ? "" : StringRes.TaskCommentPrompt;
			taskCommentTextBlock.Text = App.CurrentTask.TaskInformation.TaskComment;
			commentTextBlock.Text = string.Format(StringRes.TaskCommentFormat, App.CurrentTask.TaskInformation.TaskComment);
		}

		void saveChangesTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
				{
					// Requires free space of twice the task XML size. For example, with 300 KB of
					// XML and 500 KB free, 500 < 600, so the quota is raised by 600 KB over the
					// current quota before saving.
					if (isolatedStorageFile.AvailableFreeSpace < 2 * App.CurrentTask.XmlSize)
					{
						// IncreaseQuotaTo asks the user and returns false if they refuse;
						// Silverlight accepts the request only from a user-initiated event such as
						// this mouse click.
						if (isolatedStorageFile.IncreaseQuotaTo(isolatedStorageFile.Quota + 2 * App.CurrentTask.XmlSize))
						{
							App.CurrentTask.SaveXmlToIsolatedStorage(isolatedStorageFile);
							MessageBoxChildWindow msg = new MessageBoxChildWindow(StringRes.ChangesSaved);
							msg.Show();
						}
						else
						{
							MessageBoxChildWindow msg = new MessageBoxChildWindow(StringRes.LocalStorageQuotaCancel);
							msg.Show();
						}
					}
					else
					{
						App.CurrentTask.SaveXmlToIsolatedStorage(isolatedStorageFile);
						MessageBoxChildWindow msg = new MessageBoxChildWindow(StringRes.ChangesSaved);
						msg.Show();
					}
				}
			}
			catch (Exception ex)
			{
				// Builds one message with the exception's type, message and stack trace, plus
				// those of one inner exception when present.
				string saveError = StringRes.LocalStorageError + Environment.NewLine +
					StringRes.Exception + Environment.NewLine +
					StringRes.ExceptionMessage + ex.Message + Environment.NewLine +
					StringRes.ExceptionType + ex.GetType().Name + Environment.NewLine +
					StringRes.ExceptionStackTrace + Environment.NewLine + ex.StackTrace;
				if (ex.InnerException != null)
					saveError += Environment.NewLine +
						StringRes.InnerException + Environment.NewLine +
						StringRes.ExceptionMessage + ex.InnerException.Message + Environment.NewLine +
						StringRes.ExceptionType + ex.InnerException.GetType().Name + Environment.NewLine +
						StringRes.ExceptionStackTrace + Environment.NewLine + ex.InnerException.StackTrace;

				MessageBox.Show(saveError, StringRes.MessageBoxCaption, MessageBoxButton.OK);
			}
		}

		void cancelTaskTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			CancelPromptChildWindow cancelPrompt = new CancelPromptChildWindow();
			cancelPrompt.Closed += cancelPrompt_Closed;
			cancelPrompt.Show();
		}

		void cancelPrompt_Closed(object sender, EventArgs e)
		{
			CancelPromptChildWindow cancelPrompt = (CancelPromptChildWindow)sender;

			// Only the two listed results act; any other result leaves the task open.
			switch (cancelPrompt.Result)
			{
				case CancelPromptResult.SaveChanges:
					App.CurrentTask.SaveChangesAndCancelTask();
					break;
				case CancelPromptResult.DoNotSaveChanges:
					App.CurrentTask.Cancel();
					break;
			}
		}

		void sendToExceptionsTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			App.CurrentTask.SendToExceptions();
		}

		void techSupportTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			HtmlPage.Window.Navigate(new Uri(StringRes.TechSupportUrl), "_blank");
		}

		[ScriptableMember()]
		public string OnBeforeUnload()
		{
			// Returning an empty string makes the injected script return nothing, so the browser
			// shows no leave prompt.
			if (!App.CurrentTask.ShouldConfirmExit)
				return "";

			string errorMsg = "";
			try
			{
				using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
				{
					// On unload the quota is not raised; if free space is below twice the XML
					// size, the save is skipped and the reason is put into the prompt text.
					if (isolatedStorageFile.AvailableFreeSpace >= 2 * App.CurrentTask.XmlSize)
						App.CurrentTask.SaveXmlToIsolatedStorage(isolatedStorageFile);
					else
						errorMsg = String.Format(StringRes.StorageError, StringRes.IncreaseQuota);
				}
			}
			catch (Exception ex)
			{
				errorMsg = String.Format(StringRes.StorageError, ex.Message);
			}

			// The prompt says whether the local save failed: ClosePromptNoSave includes the error,
			// ClosePrompt is used otherwise.
			if (!String.IsNullOrEmpty(errorMsg))
				return String.Format(StringRes.ClosePromptNoSave, errorMsg);
			else
				return StringRes.ClosePrompt;
		}

		void registerOnBeforeUnload()
		{
			//Chrome and FireFox do not support OnBeforeUnload in Silverlight 4 
			//so we shouldn't try to register it
			if (HtmlPage.BrowserInformation.UserAgent.IndexOf("Chrome/") != -1
				|| HtmlPage.BrowserInformation.UserAgent.IndexOf("Firefox/") != -1)
				return;
			// The object must be registered under ScriptableObjectName before the script runs,
			// because the script reaches it through the plugin's Content property.
			HtmlPage.RegisterScriptableObject(ScriptableObjectName, this);
			string pluginId = HtmlPage.Plugin.Id;
			// Doubled braces are String.Format escapes for the script's own braces; {0} is the
			// plugin element id and {1} the scriptable name.
			HtmlPage.Window.Eval(String.Format(@"window.onbeforeunload = function() {{
					var silverlightApp = document.getElementById('{0}');
					var result = silverlightApp.Content.{1}.OnBeforeUnload();
					if(result.length > 0)
						return result;
				}}", pluginId, ScriptableObjectName));
		}

		[ScriptableMember()]
		public bool ShouldConfirm()
		{
			// Read-and-clear: the first call returns the current flag and resets it, so later
			// calls return false.
			bool shouldConfirm = App.CurrentTask.ShouldConfirmExit;
			App.CurrentTask.ShouldConfirmExit = false;
			return shouldConfirm;
		}

		void symbolTable_Unload(object sender, EventArgs e)
		{
			// Stopping the timer when the table unloads ends the periodic redraw and scroll
			// checks.
			updateTimer.Stop();
		}

		void rootScroll_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Marking the wheel event handled keeps it from bubbling further up the visual tree.
			e.Handled = true;
		}

		void linkMouseEnter(object sender, MouseEventArgs e)
		{
			TextBlock textBlock = sender as TextBlock;
			// Link hover colors come from named brushes in the application's XAML resources.
			if (textBlock != null)
				textBlock.Foreground = App.GetXamlBrush("FocusedLinkBrush");
		}

		void linkMouseLeave(object sender, MouseEventArgs e)
		{
			TextBlock textBlock = sender as TextBlock;
			if (textBlock != null)
				textBlock.Foreground = App.GetXamlBrush("UnfocusedLinkBrush");
		}

		void settingsLinkClicked(object sender, MouseButtonEventArgs e)
		{
			SettingsChildWindow settings = new SettingsChildWindow();
			settings.Closed += settingsWindowClosed;
			settings.Show();
		}

		void settingsWindowClosed(object sender, EventArgs e)
		{
			SettingsChildWindow settings = (SettingsChildWindow)sender;
			// DialogResult is a nullable bool; only an explicit true applies the settings, and
			// false or null leave everything unchanged.
			if (settings.DialogResult == true)
			{
				App.CurrentTask.PageImages.ShouldUseColorImages = settings.ShouldUseColorImages;
				App.CurrentSettings.ShouldSaveSelectionModeForCheckmarks = settings.ShouldSaveSelectionModeForCheckmarks;
				App.CurrentSettings.SelectFirstUncertainCharacter = settings.SelectFirstUncertainCharacter;
				App.CurrentSettings.SelectWholeFieldText = settings.SelectWholeFieldText;
				// After new settings are applied, the table redraws and, if the pane is visible,
				// the page image is drawn again as in the color toggle.
				symbolTable.Redraw();
				if (pageImageScroll.Visibility == Visibility.Visible)
				{
					pageImageViewer.ClearImageTag();
					showActiveSymbolInPageImage();
				}
			}
		}

		void discardTaskTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DiscardPromptChildWindow discardPrompt = new DiscardPromptChildWindow();
			discardPrompt.Closed += discardPromptClosed;
			discardPrompt.Show();
		}

		void discardPromptClosed(object sender, EventArgs e)
		{
			DiscardPromptChildWindow discardPrompt = (DiscardPromptChildWindow)sender;
			// The task is discarded only when the prompt closes with a true DialogResult.
			if (discardPrompt.DialogResult == true)
			{
				App.CurrentTask.Discard();
			}
		}
	}
}
