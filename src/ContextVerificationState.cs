/*
 * Tracks the user's position, a set index and a field index, across all context sets of the
 * current task, and moves it forward and back. The index setters roll over set boundaries, and
 * stepping past the last set switches the app to the completed stage instead of storing the index.
 * Confirming or postponing marks the current field and then jumps to the next field in any set
 * that is still Uncertain, wrapping round to the start. Listeners get CurrentFieldIndexChanging
 * before a move and CurrentFieldIndexChanged after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class ContextVerificationState
    {
        public event EventHandler CurrentFieldIndexChanging;
        public event EventHandler CurrentFieldIndexChanged;

        public int CurrentSetIndex
        {
            get
            {
                return _currentSetIndex;
            }
            set
            {
                // A value equal to the set count means past the end: it is not stored,
                // verification ends instead, and the old index stays in place.
                if(value < App.CurrentTask.ContextSets.Count)
                {
                    _currentSetIndex = value;
                    // This maximum only grows, recording the farthest set reached so far.
                    _maxAvailableSetIndex = Math.Max(_maxAvailableSetIndex, _currentSetIndex);
                }
                else
                {
                    App.ChangeVerificationStage(VerificationStage.VerificationCompleted);
                }
            }
        }

        public int CurrentFieldIndex
        {
            get
            {
                return _currentFieldIndex;
            }
            set
            {
                // Changing fires only when the value differs, but Changed fires on every
                // assignment, even when the value is the same.
                if (_currentFieldIndex != value)
                {
                    // Current field changed
                    if (CurrentFieldIndexChanging != null)
                        CurrentFieldIndexChanging(this, EventArgs.Empty);
                }

                changeCurrentFieldIndex(value);

                if (CurrentFieldIndexChanged != null)
                    CurrentFieldIndexChanged(this, EventArgs.Empty);
            }
        }

        public ContextVerificationSet CurrentSet
        {
            get
            {
                return App.CurrentTask.ContextSets[_currentSetIndex];
            }
        }

        public ContextVerificationObject CurrentField
        {
            get
            {
                return App.CurrentTask.ContextSets[_currentSetIndex].
                    Fields[_currentFieldIndex];
            }
        }

        public bool CanMoveToPrevField
        {
            get
            {
                // Only the first field of the first set has no previous field.
                return _currentSetIndex > 0 || _currentFieldIndex > 0;
            }
        }

        public bool CanMoveToNextField
        {
            get
            {
                int lastSetIndex = App.CurrentTask.ContextSets.Count - 1;
                ContextVerificationSet set = App.CurrentTask.ContextSets[lastSetIndex];
                // Example: with three sets and four fields in the last one, moving on is possible
                // unless the set index is 2 and the field index is 3.
                return _currentSetIndex < lastSetIndex || _currentFieldIndex < set.Fields.Count - 1;
            }
        }

        public void ConfirmFieldAndMoveToNext()
        {
            changeFieldStateAndMoveToNext(true);
        }

        public void PostponeFieldAndMoveToNext()
        {
            changeFieldStateAndMoveToNext(false);
        }

        public void ChangeCurrentFieldText(string newText, IEnumerable<SymbolProperties> newFlags)
        {
            ContextVerificationObject field = CurrentField;
            field.Text = newText;
            field.SymbolFlags.Clear();
            field.SymbolFlags.AddRange(newFlags);
        }

        private void changeCurrentFieldIndex(int newIndex)
        {
            // A value of -1 moves to the last field of the previous set; callers are expected to
            // check CanMoveToPrevField first.
            if (newIndex < 0)
            {
                // Move to previous set
                CurrentSetIndex--;
                _currentFieldIndex = App.CurrentTask.
                    ContextSets[_currentSetIndex].Fields.Count - 1;
            }
            else if (newIndex >= App.CurrentTask.ContextSets[_currentSetIndex].Fields.Count)
            {
                // Move to next set
                CurrentSetIndex++;
                _currentFieldIndex = 0;
            }
            else
            {
                _currentFieldIndex = newIndex;
            }
        }

        private void changeFieldStateAndMoveToNext(bool shouldConfirm)
        {
            ContextVerificationSet set = App.CurrentTask.ContextSets[_currentSetIndex];
            // The state is written before Changing fires, so listeners already see the field as
            // confirmed or postponed.
            set.Fields[_currentFieldIndex].State = shouldConfirm ? 
                VerificationObjectState.Confirmed : VerificationObjectState.Postponed;

            // Current field changed
            if (CurrentFieldIndexChanging != null)
                CurrentFieldIndexChanging(this, EventArgs.Empty);

            int newSetIndex;
            int newFieldIndex;

            if (findNextUncertainField(out newSetIndex, out newFieldIndex))
            {
                // The found indices are written to the fields directly, skipping the setters, so
                // Changed fires once and no set-boundary logic runs.
                _currentSetIndex = newSetIndex;
                _currentFieldIndex = newFieldIndex;

                // Next field found
                if (CurrentFieldIndexChanged != null)
                    CurrentFieldIndexChanged(this, EventArgs.Empty);
            }
            else
                CurrentSetIndex = App.CurrentTask.ContextSets.Count;
        }

        /// <summary>
        /// Scans forward from the field after the current one, wrapping past the last set to set 0,
        /// and stops on returning to the current position, which is never checked itself. Example:
        /// with sets of 3 and 2 fields at (1,1), it visits (1,2), moves to (2,0), wraps to (0,0),
        /// checks (0,0), (0,1), (0,2), (1,0), and stops at (1,1).
        /// </summary>
        private bool findNextUncertainField(out int setIndex, out int fieldIndex)
        {
            setIndex = _currentSetIndex;
            fieldIndex = _currentFieldIndex + 1;

            while (setIndex != _currentSetIndex || fieldIndex != _currentFieldIndex)
            {
                if (setIndex >= App.CurrentTask.ContextSets.Count)
                {
                    setIndex = 0;
                    continue;
                }

                ContextVerificationSet set = App.CurrentTask.ContextSets[setIndex];

                if (fieldIndex >= set.Fields.Count)
                {
                    fieldIndex = 0;
                    setIndex++;
                    continue;
                }

                if (set.Fields[fieldIndex].State == VerificationObjectState.Uncertain)
                    return true;

                fieldIndex++;
            }

            return false;
        }

        private int _currentSetIndex;
        private int _currentFieldIndex;
        private int _maxAvailableSetIndex;
    }
}
