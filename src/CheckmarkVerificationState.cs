/*
 * Tracks which checkmark group the user is verifying, as a pair of indexes into
 * App.CurrentTask.CheckmarkSets and into the CheckmarkGroups of the current set. Moving the field
 * index past either end of a set rolls over into the neighbouring set. Moving past the last set
 * switches to context verification instead of storing the index. Confirm and postpone mark the
 * current group, then jump to the next group still Uncertain, searching forward and wrapping
 * around. Listeners get CurrentFieldIndexChanging before a move and CurrentFieldIndexChanged after
 * it.
 */
using System;

namespace Torlatix.WelleLia.WebStations.DataVerification
{
    public class CheckmarkVerificationState
    {
        private int _currentSetIndex;
        private int _currentFieldIndex;
        /// <summary>
        /// Highest set index ever stored through CurrentSetIndex; it only grows.
        /// </summary>
        private int _maxAvailableSetIndex;

        public int CurrentSetIndex
        {
            get { return _currentSetIndex; }
            // A value at or beyond the set count is not stored. The stage switches instead, and
            // the index keeps its old value.
            set
            {
                // Если индекс в пределах границ, то просто записываем его.
                if (value < App.CurrentTask.CheckmarkSets.Count)
                {
                    _currentSetIndex = value;
                    _maxAvailableSetIndex = Math.Max(_maxAvailableSetIndex, _currentSetIndex);
                    
                    return;
                }

                // Иначе, переключаемся к этапу контекстной верификации.
                App.ChangeVerificationStage(VerificationStage.ContextVerification);
            }
        }

        public int CurrentFieldIndex
        {
            get { return _currentFieldIndex; }
            // Changing is raised only when the value differs. Changed is raised on every
            // assignment, even one that leaves the index where it was.
            set
            {
                // Сообщаем о предстоящем изменении индекса, если он действительно меняется.
                if (_currentFieldIndex != value && CurrentFieldIndexChanging != null)
                {
                    CurrentFieldIndexChanging(this, EventArgs.Empty);
                }

                changeCurrentFieldIndex(value);

                // Уведомляем об уже произошедшем изменении, если надо.
                if (CurrentFieldIndexChanged != null)
                {
                    CurrentFieldIndexChanged(this, EventArgs.Empty);
                }
            }
        }

        public CheckmarkGroupSet CurrentSet
        {
            get { return App.CurrentTask.CheckmarkSets[_currentSetIndex]; }
        }

        public CheckmarkGroupObject CurrentField
        {
            get
            {
                return App.CurrentTask.CheckmarkSets[_currentSetIndex].CheckmarkGroups[_currentFieldIndex];
            }
        }

        public bool CanMoveToPrevField
        {
            get
            {
                // False only at the first group of the first set.
                return _currentSetIndex > 0 || _currentFieldIndex > 0;
            }
        }

        public bool CanMoveToNextField
        {
            get
            {
                // Example: with three sets where the last has 4 groups, this is false only at set
                // 2, field 3. With no sets, lastSetIndex is -1 and the lookup below uses it as an
                // index.
                int lastSetIndex = App.CurrentTask.CheckmarkSets.Count - 1;
                CheckmarkGroupSet lastSet = App.CurrentTask.CheckmarkSets[lastSetIndex];

                return _currentSetIndex < lastSetIndex || _currentFieldIndex < lastSet.CheckmarkGroups.Count - 1;
            }
        }

        // Событие информирует о предстоящем изменении
        public event EventHandler CurrentFieldIndexChanging;

        // Событие информирует об уже произошедшем изменении
        public event EventHandler CurrentFieldIndexChanged;

        public void ConfirmFieldAndMoveToNext()
        {
            changeFieldStateAndMoveToNext(true);
        }

        public void PostponeFieldAndMoveToNext()
        {
            changeFieldStateAndMoveToNext(false);
        }

        /// <summary>
        /// Any index below zero goes to the last group of the previous set. Any index at or past
        /// the group count, however far past, goes to group 0 of the next set. On the last set the
        /// forward case calls CurrentSetIndex, which switches stage and keeps the set index, but
        /// the field index is still reset to 0.
        /// </summary>
        private void changeCurrentFieldIndex(int newIndex)
        {
            if (newIndex < 0)
            {
                CurrentSetIndex--;
                // Read after the decrement, so it uses the previous set's group count.
                _currentFieldIndex = App.CurrentTask.CheckmarkSets[_currentSetIndex].CheckmarkGroups.Count - 1;
            }
            else if (newIndex >= App.CurrentTask.CheckmarkSets[_currentSetIndex].CheckmarkGroups.Count)
            {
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
            // Выполняем изменение поля
            CheckmarkGroupObject currentField = App.CurrentTask.CheckmarkSets[_currentSetIndex].CheckmarkGroups[_currentFieldIndex];
            currentField.State = shouldConfirm ? VerificationObjectState.Confirmed : VerificationObjectState.Postponed;

            // Сначала информируем о том, что изменили состояние поля, но индекс еще не сменили,
            // потому что иначе рассинхронизируется состояние индикации в таблице.
            if (CurrentFieldIndexChanging != null)
            {
                CurrentFieldIndexChanging(this, EventArgs.Empty);
            }

            // The found indexes are written straight to the fields, bypassing the property
            // setters. This means no rollover or stage switch happens here, and Changing is not
            // raised a second time.
            int setIndex;
            int fieldIndex;

            if (findNextUncertainField(out setIndex, out fieldIndex))
            {
                _currentSetIndex = setIndex;
                _currentFieldIndex = fieldIndex;

                if (CurrentFieldIndexChanged != null)
                {
                    CurrentFieldIndexChanged(this, EventArgs.Empty);
                }
            }
            else
            {
                // Если не нашли ни одного неуверенного поля, переключаемся к этапу контекстной верификации
                App.ChangeVerificationStage(VerificationStage.ContextVerification);
            }
        }

        /// <summary>
        /// Scans forward from the group after the current one and wraps from the last set to set 0.
        /// It stops on returning to the current position, so the current group itself is never
        /// tested. Example: sets of 3 and 3 groups, current (1,2): it checks (0,0), (0,1), (0,2),
        /// (1,0), (1,1), then returns false. Sets with no groups are skipped.
        /// </summary>
        private bool findNextUncertainField(out int setIndex, out int fieldIndex)
        {
            setIndex = _currentSetIndex;
            fieldIndex = _currentFieldIndex + 1;

            while (setIndex != _currentSetIndex || fieldIndex != _currentFieldIndex)
            {
                // This wrap relies on fieldIndex already having been reset to 0 by the branch
                // below.
                if (setIndex >= App.CurrentTask.CheckmarkSets.Count)
                {
                    setIndex = 0;
                    continue;
                }

                CheckmarkGroupSet currentSet = App.CurrentTask.CheckmarkSets[setIndex];

                if (fieldIndex >= currentSet.CheckmarkGroups.Count)
                {
                    fieldIndex = 0;
                    setIndex++;
                    continue;
                }

                if (currentSet.CheckmarkGroups[fieldIndex].State == VerificationObjectState.Uncertain)
                {
                    return true;
                }

                fieldIndex++;
            }

            return false;
        }
    }
}
