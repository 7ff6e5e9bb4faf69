/*
 * Keeps a linear back/forward history of visited scenes as (id, name) pairs, with a cursor that
 * starts at -1 while the history is empty. Append adds entries and can move the cursor to the
 * newest one. NavigateBack and NavigateForward step the cursor and return the scene id at the new
 * position. RemoveEntry drops every entry of a scene and shifts the cursor to match, and it raises
 * HistoryChangedEvent, as Append does.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    internal class SceneHistory : BindableBase
    {
        public delegate void HistoryChangedDelegate();
        public event HistoryChangedDelegate HistoryChangedEvent;

        private readonly List<Tuple<int, string>> _histories = new List<Tuple<int, string>>();
        /// <summary>
        /// Index of the current entry. -1 means there is no current entry, and RemoveEntry can also
        /// bring it back to -1.
        /// </summary>
        private int _currentIndex = -1;

        public bool CanNavigateBack => _currentIndex > 0;

        public bool CanNavigateForward => _currentIndex < _histories.Count - 1;

        /// <summary>
        /// Number of entries after the cursor. It is 0 for an empty history, since -1 - (-1) = 0.
        /// </summary>
        public int RemainingForward => _histories.Count - 1 - _currentIndex;

        public void Append(int id, string name, bool updatePos)
        {
            // Only a change of scene is recorded, so appending the same id as the last entry twice
            // keeps one entry. New entries always go to the end, even when the cursor is behind
            // it, and forward entries are kept.
            if (_histories.Count == 0 || _histories.Last().Item1 != id)
            {
                _histories.Add(Tuple.Create(id, name));
            }
            if (updatePos)
            {
                _currentIndex = _histories.Count - 1;
            }

            InvokeChangedEvent();
        }

        public int NavigateBack()
        {
            if (!CanNavigateBack)
            {
                throw new InvalidOperationException("Navigate back not possible");
            }

            _currentIndex--;

            return _histories[_currentIndex].Item1;
        }

        public int NavigateForward()
        {
            if (!CanNavigateForward)
            {
                throw new InvalidOperationException("Navigate forward not possible");
            }

            _currentIndex++;

            return _histories[_currentIndex].Item1;
        }

        public void RemoveEntry(int id)
        {
            // The current position moves back by one for each removed entry at or before it.
            _currentIndex -= _histories.Take(_currentIndex + 1).Count(x => x.Item1 == id);
            // Example: for [A, B, A, C] with the cursor on the second A, the count above subtracts
            // 2, so after removal the cursor is 0, on B in [B, C].
            var removedEntries = _histories.RemoveAll(x => x.Item1 == id);
            if (removedEntries > 0)
            {
                InvokeChangedEvent();
            }
        }

        public void Reset()
        {
            // Raises no HistoryChangedEvent.
            _histories.Clear();
            _currentIndex = -1;
        }

        private void InvokeChangedEvent()
        {
            HistoryChangedEvent?.Invoke();
        }
    }
}
