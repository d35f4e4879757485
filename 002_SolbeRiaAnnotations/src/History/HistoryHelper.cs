/*
 * Keeps an undo stack of history entries, newest last, plus one pending slot each for style,
 * matrix and path/text edits. A caller stores a snapshot in a slot when an edit begins, can read
 * it back meanwhile, and it reaches the stack only through the matching Confirm call, which also
 * empties the slot. Other entries go straight onto the stack through Add, and PopLast takes them
 * off in reverse order.
 */
using SolbeRia.Annotations.Tools;
using System.Collections.Generic;
using System.Linq;

namespace SolbeRia.Annotations.History
{
    public class HistoryHelper
    {
        private List<IAnnotationHistory> _history;

        private StyleChangeHistory _currentStyleChangeHistory;

        private MatrixChangeHistory _currentMatrixChangeHistory;

        private PathTextChangeHistory _currentPathChangeHistory;

        public HistoryHelper()
        {
            _history = new List<IAnnotationHistory>();
        }

        /// <summary>
        /// Replaces any unconfirmed snapshot already in the slot; the replaced one is never pushed.
        /// </summary>
        public void SetCurrentStyleChange(StyleChangeHistory style)
        {
            _currentStyleChangeHistory = style;
        }

        public StyleChangeHistory GetCurrentStyleChange()
        {
            return _currentStyleChangeHistory;
        }

        public void ConfirmCurrentStyleChange()
        {
            // Confirming an empty slot does nothing, so repeated calls push at most one entry.
            if (_currentStyleChangeHistory != null)
            {
                _history.Add(_currentStyleChangeHistory);
                _currentStyleChangeHistory = null;
            }
        }

        public void SetCurrentMatrixChange(MatrixChangeHistory matrix)
        {
            _currentMatrixChangeHistory = matrix;
        }

        public MatrixChangeHistory GetCurrentMatrixChange()
        {
            return _currentMatrixChangeHistory;
        }

        public void ConfirmCurrentMatrixChange()
        {
            if (_currentMatrixChangeHistory != null)
            {
                _history.Add(_currentMatrixChangeHistory);
                _currentMatrixChangeHistory = null;
            }
        }

        public void SetCurrentPathChange(PathTextChangeHistory path)
        {
            _currentPathChangeHistory = path;
        }

        public PathTextChangeHistory GetCurrentPathChange()
        {
            return _currentPathChangeHistory;
        }

        public void ConfirmCurrentPathChange()
        {
            if (_currentPathChangeHistory != null)
            {
                _history.Add(_currentPathChangeHistory);
                _currentPathChangeHistory = null;
            }
        }

        public void Add(IAnnotationHistory input)
        {
            _history.Add(input);
        }

        public bool Any()
        {
            return _history.Any();
        }

        public IAnnotationHistory PopLast()
        {
            // Returns null on an empty stack rather than throwing.
            IAnnotationHistory history = null;

            if (Any())
            {
                history = _history.Last();
                _history.RemoveAt(_history.Count - 1);
            }

            return history;
        }
    }
}
