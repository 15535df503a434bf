/*
 * Edits one text block of a verification field as a rich text box. Each line of the block becomes
 * a paragraph, and each character is coloured red when it is flagged uncertain and black
 * otherwise. A last paragraph holds the cropped page image of the block. Text and per-character
 * flags come in through the constructor and go back out through AddBlockTextToString, which
 * rebuilds the flags from the run colours. Key, mouse and selection handlers keep the selection
 * out of the image paragraph, and when insert mode is off they keep one character selected so
 * typing replaces it. The block image is loaded by a one-shot timer started on Loaded, and F2
 * shows a half-size context image in a tooltip.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Windows.Browser;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
	public class FieldBlockTextEditor : RichTextBox
	{
		private const int ShowBlockImageDelayInMilliseconds = 100;
		private const int ImageWidthDelta = 10;
		private const double MinZoom = 0.125;
		private const double MaxZoom = 4.0;
		/// <summary>
		/// Only the editor with index 0 takes focus when it loads.
		/// </summary>
		private int _blockIndex;
		private ObjectRectangle _blockImageRect;
        private ObjectRectangle _blockContextRect;
        private Image _blockImage;
		/// <summary>
		/// False means overwrite mode, which is simulated by keeping a one-character selection; the
		/// Insert key toggles it and writes it back to the app settings.
		/// </summary>
		private bool _isInsertModeOn;
		/// <summary>
		/// Set by setCaretColor when, in overwrite mode, the caret is collapsed at the end of the
		/// text; reset on every selection change.
		/// </summary>
		private bool _isAtTextEnd;
		/// <summary>
		/// Lets focusEditorAndSetSelection skip the search for the first uncertain character when
		/// the caret at the start is already on one.
		/// </summary>
		private bool _isFirstCharacterUncertain;
        private ToolTip _toolTip;
        private Image _toolTipImage;
        /// <summary>
        /// A single character of the text matching this class is enough for contentChanged to lay
        /// out every run right to left.
        /// </summary>
        private Regex rtlRegex = new Regex(@"[\u05BE\u05C0\u05C3\u05D0-\u05EA\u05F0-\u05F4\u061B\u061F\u0621-\u063A\u0640-\u064A\u066D-\u066F\u0671-\u06D5\u06DD\u06E5-\u06E6\u06FA-\u06FE\u0700-\u070D\u0710\u0712-\u072C\u0780-\u07A5\u07B1\u200F\uFB1D\uFB1F-\uFB28\uFB2A-\uFB36\uFB38-\uFB3C\uFB3E\uFB40-\uFB41\uFB43-\uFB44\uFB46-\uFBB1\uFBD3-\uFD3D\uFD50-\uFD8F\uFD92-\uFDC7\uFDF0-\uFDFC\uFE70-\uFE74\uFE76-\uFEFC]");

		public static readonly Color UncertainSymbolColor = Colors.Red;
        public static readonly Color CertainSymbolColor   = Colors.Black;

		public FieldBlockTextEditor(string blockText, List<SymbolProperties> blockFlags, 
            ObjectRectangle blockImageRect, ObjectRectangle blockContextRect, int blockIndex)
		{
			Assertions.ArgumentNotNull(blockText != null);
			Assertions.ArgumentNotNull(blockFlags != null);
			Assertions.ArgumentNotNull(blockImageRect != null);
            Assertions.ArgumentNotNull(blockContextRect != null);

			_blockImageRect = blockImageRect;
            _blockContextRect = blockContextRect;
			_blockIndex = blockIndex;
			_isInsertModeOn = App.CurrentSettings.IsInsertCursorInFieldEditor;
            _isFirstCharacterUncertain = blockFlags.Count > 0 && blockFlags[0] == SymbolProperties.Uncertain;

			Style = App.GetXamlStyle("FieldBlockTextEditorStyle");
			HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
			Loaded += editorLoaded;
			SelectionChanged += editorSelectionChanged;

			int startIndex = 0;
			// Splits on the newline character, and i runs one past the end so the last line also
			// becomes a paragraph, even when it is empty. For "ab|c" with | as the newline, it
			// creates lines "ab" (flags 0-1) and "c" (flag 3), and the separator's flag is
			// dropped.
			for (int i = 0; i <= blockText.Length; i++)
			{
				if (i == blockText.Length || blockText[i] == FieldBlockPanel.NewLineCharacter)
				{
					// blockFlags must hold at least one flag per character of blockText, or
					// GetRange throws.
					createBlockParagraph(blockText.Substring(startIndex, i - startIndex), blockFlags.GetRange(startIndex, i - startIndex));
					startIndex = i + 1;
				}
			}

			// Added after all line paragraphs: getTextEnd and every loop bounded by Blocks.Count-1
			// rely on the image paragraph being the last block.
			createControlForPageImage();

            //Spec RTL. Set FlowDirection property for inners in paragraphs
            contentChanged(this, null);
            ContentChanged += contentChanged;
		}

        private void contentChanged(object sender, ContentChangedEventArgs e)
        {
            string text = string.Empty;
            List<SymbolProperties> flags = new List<SymbolProperties>();
            // The flags list is filled but not read; only the text is scanned.
            AddBlockTextToString(ref text, flags, false);
            bool isRightToLeft = false;
            for (int x = 0; x < text.Length; x++)
            {
                if (rtlRegex.IsMatch(text[x].ToString()))
                {
                    isRightToLeft = true;
                    break;
                }
            }

            // Skips the last block, the image paragraph, whose inline is not a Run and would fail
            // the cast below.
            for (int n = 0; n < Blocks.Count-1; n++)
            {
                Paragraph paragraph = (Paragraph)Blocks[n];
                for (int i = 0; i < paragraph.Inlines.Count; i++)
                {
                    Run inner = (Run)paragraph.Inlines[i];
                    inner.FlowDirection = isRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                }
            }

        }
        /// <summary>
        /// Appends this block's lines to the caller's text and flag list, one flag per character,
        /// so both stay the same length. Lines are joined with the newline character flagged None,
        /// and when fieldIsConfirmed is true every flag is None.
        /// </summary>
        public void AddBlockTextToString(ref string fieldText, List<SymbolProperties> fieldFlags, bool fieldIsConfirmed)
		{
			for (int i = 0; i < Blocks.Count-1; i++)
			{
				if (i > 0)
				{
					fieldText += FieldBlockPanel.NewLineCharacter;
					fieldFlags.Add(SymbolProperties.None);
				}
				Paragraph paragraph = (Paragraph)Blocks[i];
                addParagraphTextToString(paragraph, fieldIsConfirmed, ref fieldText, fieldFlags);
            }
        }

		/// <summary>
		/// Releases the block image's source; the tooltip image is released separately by
		/// HideToolTip.
		/// </summary>
		public void Clear()
		{
			if (_blockImage != null)
			{
				WriteableBitmapWrapper.ClearImageSource(_blockImage);
			}
		}

        /// <summary>
        /// Returns without showing anything if the page image is not already loaded; unlike the
        /// block image, no load is requested here.
        /// </summary>
        public void ShowToolTip()
        {
            PageImage imageSource = App.CurrentTask.PageImages.GetPageImage(_blockContextRect.PageId);
            if (imageSource == null)
                return;

            var bitmap = new PageBitmap(imageSource);
            var bitmapForFields = bitmap.CreateCroppedBitmap(_blockContextRect.Coordinates);
            // The full page bitmap is cleared once the cropped copy exists.
            bitmap.Clear();

            _toolTipImage = new Image();
            bitmapForFields.SetAsSourceForImage(_toolTipImage);
            // Shown at half the size of the context rectangle, so a 600 by 200 rectangle gives a
            // 300 by 100 image.
            _toolTipImage.Width = _blockContextRect.Coordinates.Width / 2;
            _toolTipImage.Height = _blockContextRect.Coordinates.Height / 2;

            _toolTip = new ToolTip();
            _toolTip.Background = new SolidColorBrush(Colors.Transparent);
            _toolTip.BorderBrush = new SolidColorBrush(Colors.Transparent);
            _toolTip.BorderThickness = new Thickness(0.0);
            _toolTip.Padding = new Thickness(0.0);
            _toolTip.Margin = new Thickness(0.0);
            _toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            _toolTip.PlacementTarget = this;
            _toolTip.Content = _toolTipImage;
            _toolTip.IsOpen = true;
        }

        /// <summary>
        /// Does nothing when no tooltip is open; otherwise it releases the tooltip image's source
        /// and closes the tooltip.
        /// </summary>
        public void HideToolTip()
        {
            if (_toolTip != null)
            {
                if (_toolTipImage != null)
                {
                    WriteableBitmapWrapper.ClearImageSource(_toolTipImage);
                }
                _toolTip.IsOpen = false;
                _toolTip = null;
            }
        }

		protected override void OnKeyDown(KeyEventArgs e)
		{
            // Any key press closes an open context tooltip first.
            HideToolTip();
			// Plain Enter returns before the base handler, so it never inserts a paragraph;
			// Shift+Enter goes on to the base editor. e.Handled is left false.
			if (e.Key == Key.Enter && Keyboard.Modifiers != ModifierKeys.Shift)
			{ return; }

			if (e.Key == Key.F2)
			{
                ShowToolTip();
				e.Handled = true;
				return;
			}
			if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control)
			{
				pasteFromClipboard();
				e.Handled = true;
				return;
			}
			if (e.Key == Key.Insert)
			{
				// Switching to insert mode collapses the selection at its start, so the simulated
				// overwrite selection disappears.
				_isInsertModeOn = !_isInsertModeOn;
				App.CurrentSettings.IsInsertCursorInFieldEditor = _isInsertModeOn;
				if (_isInsertModeOn)
				{
					Selection.Select(Selection.Start, Selection.Start);
				}
				e.Handled = true;
				return;
			}
			// With nothing selected and the caret at or past the end of the text, Delete is
			// ignored, so it cannot act on the break before the image paragraph.
			if (e.Key == Key.Delete && string.IsNullOrEmpty(Selection.Text) && Selection.End.CompareTo(getTextEnd()) >= 0)
			{
				return;
			}

			// Ctrl+Alt+G jumps backward and Ctrl+Alt+H jumps forward to an uncertain character;
			// the key still goes on to the base handler below.
			if (e.Key == Key.G && Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Alt))
			{
                selectAdjacentUncertainCharacter(false);
            }

			if (e.Key == Key.H && Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Alt))
			{
                selectAdjacentUncertainCharacter(true);
            }

			base.OnKeyDown(e);

			// After the base editor has moved the caret, the one-character overwrite selection is
			// rebuilt.
			if (!_isInsertModeOn)
			{
				simulateOverwriteCursor(e.Key);
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			// Repeats the overwrite adjustment on key release, after the base editor has handled
			// the key.
			base.OnKeyUp(e);
			if (!_isInsertModeOn)
			{
				simulateOverwriteCursor(e.Key);
			}
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
            HideToolTip();
			base.OnMouseLeftButtonUp(e);
			// In overwrite mode, a click that leaves a collapsed caret selects the next character,
			// unless the caret is at the end of the document.
			if (!_isInsertModeOn)
			{
				if (string.IsNullOrEmpty(Selection.Text))
				{
					TextPointer forwardPointer = Selection.Start.GetNextInsertionPosition(LogicalDirection.Forward);
					if (forwardPointer != null)
					{
						Selection.Select(Selection.Start, forwardPointer);
					}
				}
			}
		}

		protected override void OnTextInput(TextCompositionEventArgs e)
		{
			// Drops text typed with Ctrl held, and single control characters other than carriage
			// return and line feed.
			if (Keyboard.Modifiers == ModifierKeys.Control
				|| e.Text.Length == 1 && char.GetUnicodeCategory(e.Text[0]) == UnicodeCategory.Control && e.Text != "\r" && e.Text != "\n")
			{
				return;
			}
			base.OnTextInput(e);

			// Text typed into a red run takes the run's colour. After the base insert, the new
			// text is selected by counting e.Text.Length positions back from the caret, and it is
			// replaced by a black run. For example, typing "7" inside a red "abc" leaves the "7"
			// black, that is, certain.
			if (Selection.End != null && Selection.End.Parent is Run)
			{
				Run run = (Run)Selection.End.Parent;
				if (((SolidColorBrush)run.Foreground).Color == UncertainSymbolColor)
				{
					Selection.Select(Selection.Start.GetPositionAtOffset(-e.Text.Length, LogicalDirection.Backward), Selection.End);

					Run inserted = new Run();
					inserted.Foreground = new SolidColorBrush(CertainSymbolColor);
					inserted.Text = e.Text;
					Selection.Insert(inserted);
				}
			}
		}

		/// <summary>
		/// Builds one paragraph of alternating runs, starting a new run whenever the flag switches
		/// between Uncertain and None.
		/// </summary>
		private void createBlockParagraph(string text, List<SymbolProperties> flags)
		{
			Paragraph paragraph = new Paragraph();
			if (!string.IsNullOrEmpty(text))
			{
				int startIndex = 0;
				bool isCurrentUncertain = (flags[0] == SymbolProperties.Uncertain);
				for (int i = 1; i <= text.Length; i++)
				{
					// i runs to text.Length so the last run is flushed. For "ab1" with flags
					// [Uncertain, Uncertain, None], at i=2 the flag turns None, so a red "ab" is
					// added and the state flips. At i=3 the text ends and a black "1" is added. A
					// flag that is neither None nor Uncertain never starts a new run.
					if (i == text.Length || (isCurrentUncertain && flags[i] == SymbolProperties.None || !isCurrentUncertain && flags[i] == SymbolProperties.Uncertain))
					{
						Run inner = new Run();
						inner.Text = text.Substring(startIndex, i - startIndex);
						inner.Foreground = new SolidColorBrush(isCurrentUncertain ? UncertainSymbolColor : CertainSymbolColor);
						paragraph.Inlines.Add(inner);
						isCurrentUncertain = !isCurrentUncertain;
						startIndex = i;
					}
				}
			}
			// Empty lines still add an empty paragraph, so the line count and newline positions
			// survive the round trip through AddBlockTextToString.
			Blocks.Add(paragraph);
		}

		private void createControlForPageImage()
		{
			_blockImage = new Image();
			_blockImage.Style = App.GetXamlStyle("BlockImageStyle");
			InlineUIContainer blockImageContainer = new InlineUIContainer();
			blockImageContainer.Child = _blockImage;
			Paragraph paragraph = new Paragraph();
			paragraph.Inlines.Add(blockImageContainer);
			Blocks.Add(paragraph);
		}

		/// <summary>
		/// Only block 0 takes focus. The timer fires once, 100 ms later, and then loads and shows
		/// the block image.
		/// </summary>
		void editorLoaded(object sender, RoutedEventArgs e)
		{
			if (_blockIndex == 0)
			{
				focusEditorAndSetSelection();
			}
			DispatcherTimer showBlockImageTimer = new DispatcherTimer();
			showBlockImageTimer.Interval = TimeSpan.FromMilliseconds(ShowBlockImageDelayInMilliseconds);
			showBlockImageTimer.Tick += showBlockImageTimerFired;
			showBlockImageTimer.Start();
		}

		private void showBlockImageTimerFired(object sender, EventArgs e)
		{
			// Удаляем и останавливаем таймер
			DispatcherTimer timer = sender as DispatcherTimer;
			if (timer != null)
			{
				timer.Stop();
				timer.Tick -= showBlockImageTimerFired;
			}

			// Uses the cached page image if there is one; otherwise it requests the image and
			// shows it when PageImageLoaded fires.
			PageImage imageSource = App.CurrentTask.PageImages.GetPageImage(_blockImageRect.PageId);
			if (imageSource != null)
			{
				showBlockPageImage(imageSource);
			}
			else
			{
				LoadPageImageRequest request = new LoadPageImageRequest(_blockImageRect.PageId);
				request.PageImageLoaded += new System.EventHandler<LoadPageImageEventArgs>(blockPageImageLoaded);
				request.DoRequest();
			}
		}

		void blockPageImageLoaded(object sender, LoadPageImageEventArgs e)
		{
			showBlockPageImage(e.PageImage);
		}

		private void showBlockPageImage(PageImage pageImage)
		{
			_blockImage.Width = calculateImageWidth();
			PageBitmap bitmap = new PageBitmap(pageImage);
            var bitmapForFields = bitmap.CreateCroppedBitmap(_blockImageRect.Coordinates);
            bitmapForFields.SetAsSourceForImage(_blockImage);
            bitmap.Clear();
		}

		/// <summary>
		/// Sizes the image to the widest text line. For each line paragraph, the x position of the
		/// line's end, minus ImageWidthDelta, is taken as its width. The maximum becomes the image
		/// width, provided the zoom it implies stays within MinZoom and MaxZoom.
		/// </summary>
		private double calculateImageWidth()
		{
			double maxBlockWidth = 0.0;
			for (int i = 0; i < this.Blocks.Count-1; i++)
			{
				Rect blockEndRect = Blocks[i].ElementEnd.GetCharacterRect(LogicalDirection.Backward);
				maxBlockWidth = Math.Max(maxBlockWidth, blockEndRect.Left - ImageWidthDelta);
			}

			// When the widest line is below ImageWidthDelta, as with empty or very short lines,
			// the image keeps the rectangle's own width.
			if (maxBlockWidth < ImageWidthDelta)
			{
				return _blockImageRect.Coordinates.Width;
			}

			// For a rectangle width of 400, a text width of 200 gives zoom 2 and a width of 200. A
			// text width of 50 gives zoom 8, which is clamped to 400 / 4 = 100. A text width of
			// 4000 gives zoom 0.1, which is clamped to 400 / 0.125 = 3200.
			double zoom = _blockImageRect.Coordinates.Width / maxBlockWidth;
			if (zoom < MinZoom)
			{
				return _blockImageRect.Coordinates.Width / MinZoom;
			}
			if (zoom > MaxZoom)
			{
				return _blockImageRect.Coordinates.Width / MaxZoom;
			}

			return maxBlockWidth;
		}

		private void focusEditorAndSetSelection()
		{
			// Focuses the hosting plugin in the page first, then this control.
			HtmlPage.Plugin.Focus();
			this.Focus();
			if (App.CurrentSettings.SelectWholeFieldText)
			{
				Selection.Select(ContentStart, ContentEnd);
			}
			else
			{
				Selection.Select(ContentStart, ContentStart);
				// With the caret at the start, a first character that is already uncertain is
				// already in place, so the search is skipped.
				if (App.CurrentSettings.SelectFirstUncertainCharacter && !_isFirstCharacterUncertain)
				{
					selectAdjacentUncertainCharacter(true);
				}
				if (!_isInsertModeOn)
				{
					// Key.Right makes simulateOverwriteCursor select the character after the
					// caret.
					simulateOverwriteCursor(Key.Right);
				}
			}
		}

		/// <summary>
		/// Certainty is read back from each run's foreground colour, so only runs coloured exactly
		/// UncertainSymbolColor count as uncertain; every inline is cast to Run.
		/// </summary>
		private void addParagraphTextToString(Paragraph paragraph, bool fieldIsConfirmed, ref string fieldText, List<SymbolProperties> fieldFlags)
		{
			foreach (Inline inline in paragraph.Inlines)
			{
				Run run = (Run)inline;
				bool isUncertain = (run.Foreground as SolidColorBrush).Color == UncertainSymbolColor;
				fieldText += run.Text;
				for (int i = 0; i < run.Text.Length; i++)
				{
					fieldFlags.Add(isUncertain && !fieldIsConfirmed ? SymbolProperties.Uncertain : SymbolProperties.None);
				}
			}
		}

		/// <summary>
		/// If clipboard access fails with a SecurityException, nothing is pasted.
		/// </summary>
		private void pasteFromClipboard()
		{
			try
			{
				addTextToCursor(Clipboard.GetText());
			}
			catch (System.Security.SecurityException) { }
		}

		/// <summary>
		/// The inserted text replaces the selection and is always black, that is, certain.
		/// </summary>
		private void addTextToCursor(string text)
		{
			Run run = new Run();
			run.Foreground = new SolidColorBrush(CertainSymbolColor);
			run.Text = text;
			Selection.Insert(run);
		}

		/// <summary>
		/// Order matters: the selection is first clamped out of the image, then the caret colour
		/// and _isAtTextEnd are worked out from the clamped selection.
		/// </summary>
		private void editorSelectionChanged(object sender, RoutedEventArgs e)
		{
			_isAtTextEnd = false;
			deselectBlockImage();
			setCaretColor();
		}

		/// <summary>
		/// Moves any selection end that lies past the text end back to the text end. Reselecting
		/// raises SelectionChanged again, but the clamped selection is not moved a second time.
		/// </summary>
		private void deselectBlockImage()
		{
			TextPointer textEnd = getTextEnd();
			bool isStartInBlockImage = textEnd.CompareTo(Selection.Start) < 0;
			bool isEndInBlockImage = textEnd.CompareTo(Selection.End) < 0;
			if (isStartInBlockImage || isEndInBlockImage)
			{
				Selection.Select(isStartInBlockImage ? textEnd : Selection.Start, isEndInBlockImage ? textEnd : Selection.End);
			}
		}

		/// <summary>
		/// The last insertion position before the image paragraph, which is the end of the last
		/// text line.
		/// </summary>
		private TextPointer getTextEnd()
		{
			return Blocks[Blocks.Count - 1].ElementStart.GetNextInsertionPosition(LogicalDirection.Backward);
		}

		/// <summary>
		/// The caret is black in insert mode, or when it is collapsed at the text end; otherwise it
		/// is white. _isAtTextEnd becomes true only in the second case, and only in overwrite mode.
		/// </summary>
		private void setCaretColor()
		{
			if (_isInsertModeOn || string.IsNullOrEmpty(Selection.Text) && Selection.End.CompareTo(getTextEnd()) >= 0)
			{
				_isAtTextEnd = !_isInsertModeOn;
				this.CaretBrush = new SolidColorBrush(Colors.Black);
			}
			else
			{
				this.CaretBrush = new SolidColorBrush(Colors.White);
			}
		}

		/// <summary>
		/// Acts only when Shift is not held and nothing is selected. Away from the text end, Left
		/// selects the character before the caret; otherwise the character after the caret is
		/// selected, or the caret stays put at the document end. At the text end, keys other than
		/// Left leave the caret collapsed so text can be appended.
		/// </summary>
		private void simulateOverwriteCursor(Key key)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift
				&& string.IsNullOrEmpty(Selection.Text))
			{
				TextPointer backwardPointer = Selection.Start.GetNextInsertionPosition(LogicalDirection.Backward);
				if (!_isAtTextEnd && key == Key.Left && backwardPointer != null)
				{
					Selection.Select(backwardPointer, Selection.Start);
					return;
				}
				if (!_isAtTextEnd || key == Key.Left)
				{
					TextPointer forwardPointer = Selection.Start.GetNextInsertionPosition(LogicalDirection.Forward);
					Selection.Select(Selection.Start, forwardPointer ?? Selection.Start);
				}
			}
		}

		/// <summary>
		/// Steps one insertion position at a time and selects each character to read its
		/// foreground. A forward search stops at the text end, and a backward search stops at the
		/// document start. On a hit, the caret is collapsed just before that character; with no
		/// hit, it returns to where it started.
		/// </summary>
		private void selectAdjacentUncertainCharacter(bool searchForward)
		{
			TextPointer oldStart = Selection.Start;
			TextPointer textEnd = getTextEnd();
			TextPointer position = oldStart.GetNextInsertionPosition(searchForward ? LogicalDirection.Forward : LogicalDirection.Backward);
			while (position != null && (position.CompareTo(textEnd) < 0 || !searchForward))
			{
				Selection.Select(position, position.GetNextInsertionPosition(LogicalDirection.Forward));
				SolidColorBrush brush = (SolidColorBrush)Selection.GetPropertyValue(TextElement.ForegroundProperty);
				if (brush.Color == UncertainSymbolColor)
				{
					Selection.Select(position, position);
					return;
				}
				position = position.GetNextInsertionPosition(searchForward ? LogicalDirection.Forward : LogicalDirection.Backward);
			}
			if (oldStart != null)
			{
				Selection.Select(oldStart, oldStart);
			}
		}
	}
}
