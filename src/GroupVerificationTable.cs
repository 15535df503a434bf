/*
 * Displays the symbols of the task's group sets as a grid of cells on a canvas, one screen of rows
 * times columns at a time, and lets the user page through them and change each symbol's
 * verification state. Paging goes through setFirstSymbolIndex, which may step into the next or
 * previous group set before it calls redrawTable. redrawTable clears the canvas, groups the
 * screen's symbol indices by page, draws placeholders for unused slots, and leaves the real cells
 * to dispatcher timer ticks or page image load callbacks. The position in sets, screens and the
 * active symbol lives in the index fields, and events report each change. Past the last set, the
 * table raises Unloaded and switches the application to checkmark group verification.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class GroupVerificationTable
    {
        /// <summary>
        /// The table owns the canvas contents: every redraw removes all of its children before
        /// placing new cells.
        /// </summary>
        public GroupVerificationTable(Canvas parentCanvas)
        {
            Assertions.ArgumentNotNull(parentCanvas != null);
            _parentCanvas = parentCanvas;
        }

        public int RowCount
        {
            get { return _rowCount; }
        }

        public int ColumnCount
        {
            get { return _columnCount; }
        }

        /// <summary>
        /// Assigning runs currentSetIndexChanged. That either moves to another group set or, past
        /// the last set, unloads the table without storing the new value.
        /// </summary>
        public int CurrentSetIndex
        {
            get { return _currentSetIndex; }
            private set
            {
                if (_currentSetIndex != value)
                    currentSetIndexChanged(value);
            }
        }

        /// <summary>
        /// The change is applied only when cells for both the old and the new index are drawn.
        /// Otherwise the assignment is ignored and the index keeps its old value.
        /// </summary>
        public int ActiveSymbolIndex
        {
            get { return _activeSymbolIndex; }
            set
            {
                if (_activeSymbolIndex != value)
                    activeSymbolIndexChanged(value);
            }
        }

        public bool IsPrevScreenEnabled
        {
            get { return _isPrevScreenEnabled; }
            set
            {
                if (_isPrevScreenEnabled != value)
                {
                    _isPrevScreenEnabled = value;
                    if (PrevScreenEnabledChanged != null)
                        PrevScreenEnabledChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Updated by testScreenCompleteness. The event fires only on a real change, not on every
        /// check.
        /// </summary>
        public bool IsScreenComplete
        {
            get { return _isScreenComplete; }
            set
            {
                if (_isScreenComplete != value)
                {
                    _isScreenComplete = value;
                    if (ScreenCompletenessChanged != null)
                        ScreenCompletenessChanged(this, EventArgs.Empty);
                }
            }
        }

        public void Redraw()
        {
            redrawTable();
        }

        public event EventHandler Unloaded;

        public event EventHandler CurrentSetIndexChanged;

        public event EventHandler FirstSymbolIndexChanging;

        public event EventHandler FirstSymbolIndexChanged;

        public event EventHandler ActiveSymbolIndexChanged;

        public event EventHandler PrevScreenEnabledChanged;

        public event EventHandler ScreenCompletenessChanged;

        public event EventHandler AllSymbolImagesShown;

        /// <summary>
        /// Redraws only when the size changes and keeps the current first symbol index. A screen
        /// may therefore start at an index that is not a multiple of the new rows times columns.
        /// </summary>
        public void SetTableSize(int rowCount, int columnCount)
        {
            if (_rowCount != rowCount || _columnCount != columnCount)
            {
                _rowCount = rowCount;
                _columnCount = columnCount;

                redrawTable();
            }
        }

        public void ConfirmScreenAndMoveToNext()
        {
            changeAllScreenCellStatesAndMoveToNext(VerificationObjectState.Confirmed);
        }

        public void PostponeScreenAndMoveToNext()
        {
            changeAllScreenCellStatesAndMoveToNext(VerificationObjectState.Postponed);
        }

        /// <summary>
        /// Steps back one full screen: with a 2 by 3 grid and the first index at 12, the request is
        /// 6. Negative results are resolved by adjustFirstSymbolIndex.
        /// </summary>
        public void MoveToPrevScreen()
        {
            setFirstSymbolIndex(_firstSymbolIndex - _rowCount * _columnCount);
        }

        public void MoveToNextScreen()
        {
            setFirstSymbolIndex(_firstSymbolIndex + _rowCount * _columnCount);
        }

        public void MoveToBeginning()
        {
            ActiveSymbolIndex = _firstSymbolIndex;
        }

        /// <summary>
        /// Uses the number of cells drawn so far, so it equals _lastSymbolIndex only once every
        /// cell on the screen has been drawn.
        /// </summary>
        public void MoveToEnd()
        {
            ActiveSymbolIndex = _firstSymbolIndex + _symbolCellByIndex.Count - 1;
        }

        public void ShowActiveSymbolToolTip()
        {
            GroupVerificationCell cell = null;
            if (_symbolCellByIndex.TryGetValue(_activeSymbolIndex, out cell))
                cell.ShowToolTip();
        }

        public void HideActiveSymbolToolTip()
        {
            GroupVerificationCell cell = null;
            if (_symbolCellByIndex.TryGetValue(_activeSymbolIndex, out cell))
                cell.HideToolTip();
        }

        /// <summary>
        /// Cycles the active cell's state. From Initial or Confirmed, a checked or unchecked
        /// initial value is flipped to its opposite and marked Corrected, and any other value is
        /// postponed. Corrected and Deleted go to Postponed, Postponed returns to Initial, and any
        /// other state fails the assertion.
        /// </summary>
        public void ToggleActiveSymbolState()
        {
            GroupVerificationCell cell = null;
            if (!_symbolCellByIndex.TryGetValue(_activeSymbolIndex, out cell))
                return;

            switch (cell.SymbolState)
            {
                case VerificationObjectState.Initial:
                case VerificationObjectState.Confirmed:
                    switch (cell.InitialSymbolValue)
                    {
                        case Constants.CheckedSymbol:
                            cell.ChangeSymbolState(VerificationObjectState.Corrected, Constants.UncheckedSymbol);
                            break;
                        case Constants.UncheckedSymbol:
                            cell.ChangeSymbolState(VerificationObjectState.Corrected, Constants.CheckedSymbol);
                            break;
                        default:
                            cell.ChangeSymbolState(VerificationObjectState.Postponed, string.Empty);
                            break;
                    }
                break;

                case VerificationObjectState.Corrected:
                case VerificationObjectState.Deleted:
                    cell.ChangeSymbolState(VerificationObjectState.Postponed, string.Empty);
                    break;

                case VerificationObjectState.Postponed:
                    cell.ChangeSymbolState(VerificationObjectState.Initial, string.Empty);
                    break;

                default:
                    Assertions.ArgumentValid(false);
                    break;
            }

            testScreenCompleteness();
        }

        public void ConfirmActiveSymbol()
        {
            GroupVerificationCell cell = null;
            if (_symbolCellByIndex.TryGetValue(_activeSymbolIndex, out cell))
                cell.ChangeSymbolState(VerificationObjectState.Confirmed, string.Empty);
            testScreenCompleteness();
        }

        public void PostponeActiveSymbol()
        {
            GroupVerificationCell cell = null;
            if (_symbolCellByIndex.TryGetValue(_activeSymbolIndex, out cell))
                cell.ChangeSymbolState(VerificationObjectState.Postponed, string.Empty);
            testScreenCompleteness();
        }

        /// <summary>
        /// Free corrections apply only to cells whose initial value is neither the checked nor the
        /// unchecked symbol.
        /// </summary>
        public void CorrectActiveSymbol(string newValue)
        {
            GroupVerificationCell cell = null;
            if (_symbolCellByIndex.TryGetValue(_activeSymbolIndex, out cell))
                if (cell.InitialSymbolValue != Constants.CheckedSymbol && cell.InitialSymbolValue != Constants.UncheckedSymbol)
                    cell.ChangeSymbolState(VerificationObjectState.Corrected, newValue);
            testScreenCompleteness();
        }

        /// <summary>
        /// Decides from the current group set's OriginalSymbolValue rather than from the active
        /// cell, so it gives the same answer for every symbol of the set.
        /// </summary>
        public bool CanDeleteActiveSymbol()
        {
            var group = App.CurrentTask.GroupSets[_currentSetIndex];
            return group.OriginalSymbolValue != Constants.CheckedSymbol && group.OriginalSymbolValue != Constants.UncheckedSymbol;
        }

        public void DeleteActiveSymbol()
        {
            GroupVerificationCell cell = null;
            if (_symbolCellByIndex.TryGetValue(_activeSymbolIndex, out cell))
                cell.ChangeSymbolState(VerificationObjectState.Deleted, string.Empty);
            testScreenCompleteness();
        }

        /// <summary>
        /// A request for the index already shown does nothing, so no events fire and no redraw
        /// happens.
        /// </summary>
        void setFirstSymbolIndex(int newValue)
        {
            if (_firstSymbolIndex != newValue)
                firstSymbolIndexChanged(newValue);
        }

        /// <summary>
        /// An index at or beyond the number of group sets ends this stage: Unloaded is raised and
        /// the application moves on, while _currentSetIndex keeps its old value. Otherwise the
        /// active symbol is reset to 0 without moving the focus. The focus is set when the redraw
        /// draws that cell.
        /// </summary>
        void currentSetIndexChanged(int newIndex)
        {
            if (newIndex >= App.CurrentTask.GroupSets.Count)
            {
                if (Unloaded != null)
                    Unloaded(this, EventArgs.Empty);
                App.ChangeVerificationStage(VerificationStage.CheckmarkGroupVerification);
            }
            else
            {
                _currentSetIndex = newIndex;
                _activeSymbolIndex = 0;

                if (CurrentSetIndexChanged != null)
                    CurrentSetIndexChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Indices are adjusted first, so FirstSymbolIndexChanging listeners already see the new
        /// position. The previous-screen flag is updated next, then the table is redrawn, and
        /// FirstSymbolIndexChanged is raised last.
        /// </summary>
        void firstSymbolIndexChanged(int newIndex)
        {
            adjustFirstSymbolIndex(newIndex);

            if (FirstSymbolIndexChanging != null)
                FirstSymbolIndexChanging(this, EventArgs.Empty);

            // Going back is possible unless the view is on the first screen of the first set.
            IsPrevScreenEnabled = _currentSetIndex > 0 || _firstSymbolIndex > 0;

            redrawTable();

            if (FirstSymbolIndexChanged != null)
                FirstSymbolIndexChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Moves into the next set when newIndex passes the last symbol. It moves into the previous
        /// set only when the view already starts at 0. A negative index from a later screen just
        /// clamps to 0, as with first index 4 on a 6-cell grid.
        /// </summary>
        void adjustFirstSymbolIndex(int newIndex)
        {
            if (newIndex >= App.CurrentTask.GroupSets[_currentSetIndex].Symbols.Count)
            {
                CurrentSetIndex++;
                _firstSymbolIndex = 0;
            }
            else if (newIndex >= 0)
            {
                _firstSymbolIndex = newIndex;
            }
            else  // newIndex < 0
            {
                if (_firstSymbolIndex == 0)
                {
                    CurrentSetIndex--;
                    // Finds the start of the previous set's last screen. With 14 symbols and 6
                    // cells per screen, (14 - 1) / 6 = 2, so the first index becomes 12 and the
                    // screen shows symbols 12 and 13.
                    int lastScreenNumber = (App.CurrentTask.GroupSets[_currentSetIndex].Symbols.Count - 1) / (_rowCount * _columnCount);
                    _firstSymbolIndex = lastScreenNumber * _rowCount * _columnCount;
                }
                else
                {
                    _firstSymbolIndex = 0;
                }
            }
        }

        void activeSymbolIndexChanged(int newIndex)
        {
            GroupVerificationCell oldCell;
            GroupVerificationCell newCell;
            if (_symbolCellByIndex.TryGetValue(_activeSymbolIndex, out oldCell) &&
                _symbolCellByIndex.TryGetValue(newIndex, out newCell))
            {
                oldCell.UnsetFocus();
                newCell.SetFocus();
                _activeSymbolIndex = newIndex;
                if (ActiveSymbolIndexChanged != null)
                    ActiveSymbolIndexChanged(this, EventArgs.Empty);
            }
        }

        void redrawTable()
        {
            // The tooltip is hidden while the old cells still exist, because clear() discards
            // them.
            HideActiveSymbolToolTip();

            GroupVerificationSet currentGroup = App.CurrentTask.GroupSets[_currentSetIndex];

            // Last index on this screen, capped by the set's size: 14 symbols, first index 12 and
            // 6 cells give Math.Min(14, 18) - 1 = 13.
            _lastSymbolIndex = Math.Min(currentGroup.Symbols.Count, _firstSymbolIndex + _rowCount * _columnCount) - 1;

            // Keeps the active symbol on screen. After paging, it falls back to the first cell.
            if (_activeSymbolIndex < _firstSymbolIndex || _activeSymbolIndex > _lastSymbolIndex)
                _activeSymbolIndex = _firstSymbolIndex;

            clear();

            // Runs after clear() because the later drawing steps look up in this map which pages
            // the screen needs.
            fillPageSymbolIndices(currentGroup);

            // Placeholders are placed at once, while real cells follow later through the timer or
            // page loads.
            drawEmptyCells();
            drawCells();
        }

        void clear()
        {
            foreach (GroupVerificationCell cell in _symbolCellByIndex.Values)
                cell.Clear();

            _symbolCellByIndex.Clear();
            _pageSymbolIndicesByPageId.Clear();
            _parentCanvas.Children.Clear();
        }

        void fillPageSymbolIndices(GroupVerificationSet currentGroup)
        {
            for (int index = _firstSymbolIndex; index <= _lastSymbolIndex; index++)
            {
                string pageId = currentGroup.Symbols[index].PageId;
                if (!_pageSymbolIndicesByPageId.ContainsKey(pageId))
                    _pageSymbolIndicesByPageId.Add(pageId, new List<int>());
                _pageSymbolIndicesByPageId[pageId].Add(index);
            }
        }

        void drawEmptyCells()
        {
            // Fills the slots after the last symbol up to a full screen. For example, indices 14
            // to 17 are filled when symbols 12 and 13 occupy a 6-cell screen.
            for (int index = _lastSymbolIndex + 1; index < _firstSymbolIndex + _rowCount * _columnCount; index++)
            {
                int rowNumber = (index - _firstSymbolIndex) / _columnCount;
                int columnNumber = (index - _firstSymbolIndex) % _columnCount;

                // cell size + 2 * border + space = 58 + 2 * 1 + 10
                int canvasX = 10 + columnNumber * 70 + 6;
                // Column 2 gives 10 + 2 * 70 + 6 = 156 pixels from the left, and rows use the same
                // spacing downward.
                int canvasY = 10 + rowNumber * 70 + 6;

                Border emptyCell = new Border();
                emptyCell.Style = App.GetXamlStyle("EmptyCellStyle");
                emptyCell.Width = 58;
                emptyCell.Height = emptyCell.Width;
                emptyCell.SetValue(Canvas.LeftProperty, (Double)canvasX);
                emptyCell.SetValue(Canvas.TopProperty, (Double)canvasY);

                _parentCanvas.Children.Add(emptyCell);
            }
        }

        /// <summary>
        /// A zero-interval timer defers drawing to a later dispatcher tick, so redrawTable returns
        /// before any page image is processed.
        /// </summary>
        void drawCells()
        {
            TaggedTimer timer = new TaggedTimer(null);
            timer.Interval = TimeSpan.FromMilliseconds(0);
            timer.Tick += drawCellsTimerFired;
            timer.Start();
        }

        /// <summary>
        /// Each tick draws at most one page whose image is already cached, then schedules another
        /// tick tagged with that page id. Pages that are not cached are requested and drawn later
        /// by pageImageLoaded. The first tick has a null tag and starts at the first page. A tagged
        /// tick skips pages up to and including the tagged one, relying on the key order being the
        /// same between ticks. If the tagged page is no longer a key, for example after a redraw,
        /// that tick draws nothing.
        /// </summary>
        void drawCellsTimerFired(object sender, EventArgs e)
        {
            TaggedTimer timer = sender as TaggedTimer;
            if (timer != null)
            {
                // Stopped and unhooked so that each timer fires only once.
                timer.Stop();
                timer.Tick -= drawCellsTimerFired;
                string tag = (string)timer.Tag;

                foreach (string pageId in _pageSymbolIndicesByPageId.Keys)
                {
                    if (tag == null)
                    {
						PageImage pageImage = App.CurrentTask.PageImages.GetPageImage(pageId);
                        if (pageImage != null)
                        {
                            drawPageCells(pageImage);
                            TaggedTimer newTimer = new TaggedTimer(pageId);
                            newTimer.Interval = TimeSpan.FromMilliseconds(0);
                            newTimer.Tick += drawCellsTimerFired;
                            newTimer.Start();
                            break;
                        }
                        else
                        {
                            LoadPageImageRequest request = new LoadPageImageRequest(pageId);
                            request.PageImageLoaded += pageImageLoaded;
                            request.DoRequest();
                        }
                    }
                    else if (tag == pageId)
                    {
                        tag = null;
                    }
                }
            }
        }

        /// <summary>
        /// Loads may complete after the screen has changed. drawPageCells ignores pages that the
        /// current screen does not use.
        /// </summary>
        private void pageImageLoaded(object sender, LoadPageImageEventArgs e)
        {
            drawPageCells(e.PageImage);
        }

        /// <summary>
        /// Draws all cells of one page from cropped parts of its image. A page's cells are created
        /// together, so if its first index already has a cell, the page counts as drawn. This
        /// avoids duplicate keys when a load completes for a page already drawn from the cache. On
        /// failure the bitmap is cleared, an error window opens, and completeness is not rechecked.
        /// </summary>
        void drawPageCells(PageImage pageImage)
        {
            PageBitmap bitmap = null;

            try
            {
                if (!_pageSymbolIndicesByPageId.ContainsKey(pageImage.Id))
                    return;

                List<int> pageSymbolIndices = _pageSymbolIndicesByPageId[pageImage.Id];

                if (!_symbolCellByIndex.ContainsKey(pageSymbolIndices[0]))
                {
                    GroupVerificationSet currentGroup = App.CurrentTask.GroupSets[_currentSetIndex];
                    bitmap = new PageBitmap(pageImage);
                    foreach (int symbolIndex in pageSymbolIndices)
                    {
                        GroupVerificationObject symbol = currentGroup.Symbols[symbolIndex];
                        WriteableBitmapWrapper symbolBitmap = bitmap.CreateCroppedBitmap(symbol.SymbolRect);
                        drawCell(symbolIndex, symbol, symbolBitmap);
                    }
                    bitmap.Clear();
                }
            }
            catch (Exception error)
            {
                if (bitmap != null)
                    bitmap.Clear();

                PageErrorChildWindow errorDlg = new PageErrorChildWindow(error);
                errorDlg.Closed += errorWindowClosed;
                errorDlg.Show();

                return;
            }

            testScreenCompleteness();
            // The count exceeds last minus first only when every screen slot has a cell: symbols
            // 12 and 13 need two cells, and 2 > 13 - 12.
            if (_symbolCellByIndex.Count > _lastSymbolIndex - _firstSymbolIndex)
                if (AllSymbolImagesShown != null)
                    AllSymbolImagesShown(this, EventArgs.Empty);
            
        }

        /// <summary>
        /// The grid position comes from the offset within the screen. With 3 columns and first
        /// index 12, index 16 has offset 4, which gives row 1, column 1.
        /// </summary>
        void drawCell(int index, GroupVerificationObject symbol, WriteableBitmapWrapper symbolBitmap)
        {
            int rowNumber = (index - _firstSymbolIndex) / _columnCount;
            int columnNumber = (index - _firstSymbolIndex) % _columnCount;

            GroupVerificationCell cell = new GroupVerificationCell(index, rowNumber, columnNumber, symbol, symbolBitmap, _parentCanvas);
            cell.Clicked += cellClicked;
            _symbolCellByIndex.Add(index, cell);

            if (index == _activeSymbolIndex)
                cell.SetFocus();
        }

        /// <summary>
        /// Makes a clicked inactive cell the active one, then toggles the active symbol, so a
        /// single click both selects a cell and changes it.
        /// </summary>
        void cellClicked(object sender, MouseButtonEventArgs e)
        {
            GroupVerificationCell cell = (GroupVerificationCell)sender;
            if (cell.SymbolIndex != _activeSymbolIndex)
            {
                HideActiveSymbolToolTip();
                ActiveSymbolIndex = cell.SymbolIndex;
            }
            ToggleActiveSymbolState();
        }

        /// <summary>
        /// A true dialog result cancels the whole task. Any other result waits one second on the
        /// calling thread and then redraws, which clears all cells and loads the screen's pages
        /// again.
        /// </summary>
        void errorWindowClosed(object sender, EventArgs e)
        {
            ChildWindow dlg = (ChildWindow)sender;
            if (dlg.DialogResult == true)
            {
                System.Threading.Thread.Sleep(1000);
                App.CurrentTask.Cancel();
            }
            else
            {
                System.Threading.Thread.Sleep(1000);
                redrawTable();
            }
        }

        /// <summary>
        /// Complete only when every index from first to last has a drawn cell whose state is no
        /// longer Initial. An undrawn cell counts as incomplete, and a screen without symbols
        /// counts as complete.
        /// </summary>
        void testScreenCompleteness()
        {
            for (int index = _firstSymbolIndex; index <= _lastSymbolIndex; index++)
            {
                GroupVerificationCell cell = null;
                if (!_symbolCellByIndex.TryGetValue(index, out cell) ||
                    cell.SymbolState == VerificationObjectState.Initial)
                {
                    IsScreenComplete = false;
                    return;
                }
            }
            IsScreenComplete = true;
        }

        /// <summary>
        /// Only cells still in the Initial state take the new state, so earlier corrections,
        /// deletions and postponements are kept. The move to the next screen happens only if the
        /// screen is then complete, which is not the case while some cells are still waiting for
        /// page images.
        /// </summary>
        void changeAllScreenCellStatesAndMoveToNext(VerificationObjectState newState)
        {
            Assertions.ArgumentValid(newState == VerificationObjectState.Confirmed || newState == VerificationObjectState.Postponed);

            for (int index = _firstSymbolIndex; index <= _lastSymbolIndex; index++)
            {
                GroupVerificationCell cell = null;

                if (_symbolCellByIndex.TryGetValue(index, out cell))
                    if (cell.SymbolState == VerificationObjectState.Initial)
                        cell.ChangeSymbolState(newState, string.Empty);
            }
            testScreenCompleteness();
            if (_isScreenComplete)
                MoveToNextScreen();
        }

        bool _isPrevScreenEnabled;
        bool _isScreenComplete;

        int _rowCount;
        int _columnCount;
        Canvas _parentCanvas;
        /// <summary>
        /// Drawn cells keyed by their index within the current group set. It holds only the current
        /// screen's cells and is emptied by clear().
        /// </summary>
        Dictionary<int, GroupVerificationCell> _symbolCellByIndex = new Dictionary<int, GroupVerificationCell>();
        /// <summary>
        /// For each page, the current screen's symbol indices that lie on it, in increasing order.
        /// </summary>
        Dictionary<string, List<int>> _pageSymbolIndicesByPageId = new Dictionary<string, List<int>>();

        int _currentSetIndex;
        /// <summary>
        /// Index, within the current set's symbols, of the symbol in the grid's top left cell.
        /// </summary>
        int _firstSymbolIndex;
        int _lastSymbolIndex;
        int _activeSymbolIndex;
    }

    /// <summary>
    /// A dispatcher timer carrying a read-only tag fixed at construction. The table uses the tag to
    /// pass the last drawn page id, or null, to the next tick.
    /// </summary>
    public class TaggedTimer : System.Windows.Threading.DispatcherTimer
    {
        object _tag;

        public TaggedTimer(object tag)
        {
            _tag = tag;
        }

        public object Tag
        {
            get { return _tag; }
        }
    }
}
