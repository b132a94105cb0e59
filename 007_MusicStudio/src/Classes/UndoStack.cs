/*
 * Keeps a linear history of states, with m_nPosition pointing at the current one. Undo and Redo
 * move that cursor and return the state it lands on, or default(T) when they cannot move. Pushing
 * a state after undoing discards every state ahead of the cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MusicStudio.Classes
{
    class UndoStack<T>
    {
        public int m_nPosition = 0;
        public List<T> m_stack = new List<T>();
   
        public void PushState(T state)
        {
            if (m_stack.Count > 0)
            {
                // remove all the states from end of the stack if you do something while you are undoing...
                while (m_nPosition + 1 < m_stack.Count)
                {
                    m_stack.RemoveAt(m_stack.Count - 1);
                }
            }

            // For example, with states A, B, C and the cursor at 0 after two undos, pushing D
            // removes C and B, leaving A, D with the cursor at 1.
            m_stack.Add(state);

            m_nPosition = m_stack.Count - 1; // save current position
        }

        public bool CanDoUndo
        {
            get
            {
                // Index 0 holds the oldest state, so undo needs at least two entries and a cursor
                // past the start.
                return m_nPosition > 0 && m_stack.Count > 1;
            }
        }

        public bool CanDoRedo
        {
            get
            {
                return m_nPosition < m_stack.Count - 1;
            }
        }

        public T Redo()
        {
            if (CanDoRedo)
            {
                m_nPosition++;
                return this.Current;
            }
            return default(T);
        }

        public T Undo()
        {
            if (CanDoUndo)
            {
                m_nPosition--;
                return this.Current;
            }
            return default(T);
        }

        public void Clear()
        {
            m_nPosition = 0;
            m_stack.Clear();
        }

        public bool IsEmpty
        {
            get
            {
                return m_stack.Count == 0;
            }
        }

        public T Current
        {
            get
            {
                // The bounds check makes an empty stack or a stray cursor return default(T)
                // instead of throwing.
                if (m_stack.Count>0 &&  m_nPosition >= 0 && m_nPosition < m_stack.Count)
                    return m_stack[m_nPosition];
                return default(T);
            }
        }
    }
}
