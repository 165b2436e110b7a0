using System;
using System.Collections.Generic;
using System.Threading;
#pragma warning disable 1591

namespace Sylelia
{
    /// <summary> A thread-safe queue.
    /// Has thread-safe hot swappable reader with Get() function.
    /// The Get() function returns default(T), if the queue is empty. See also Wait().
    /// Has unblocked multiple thread thread-safe writes with Put() function.
    /// The Put() thread should never be blocked, since it goes as quickly as possible.
    /// </summary>
    public class TSQue<T> : IQueue<T>
    {
        // private methods:
        private void synchronized(func _fn)
        {
            try
            {
                m_optex.Enter();
                _fn();
            }
            finally
            {
                m_optex.Exit();
            }
        }

        private delegate void func();
        // instance variables:
        private System.Collections.Generic.LinkedList<T> m_list;
        private AutoResetEvent m_event;
        private Optex m_optex = new Optex();
        // public methods:
        /// <summary> constructor. </summary>
        public TSQue()
        {
            m_list = new System.Collections.Generic.LinkedList<T>();
            m_event = new AutoResetEvent(false);
        }

        #region IQueue<T> Members
        /// <summary> Called from multiple thread.
        /// Should never block.
        /// Other thread may write and insert
        /// their elements during this thread
        /// executes this function. Puts the
        /// element at the end of the queue.
        /// </summary>
        public void Put(T _element)
        {
            // The append and the signal happen under the same lock, so a waiter that finds the
            // list empty cannot miss a Put that finishes before it waits.
            synchronized(() => 
            {
                m_list.AddLast(_element);
                // AutoResetEvent wakes one waiter. A Set made while no one waits stays pending, so
                // the next WaitOne returns at once and the loop checks the list again.
                m_event.Set(); /// notify blocked waiting consumers
            });
        }

        /// <summary> The main consumer Get() thread.
        /// Gets the first element of the queue,
        /// removes it and returns it.
        /// If the queue is empty, returns default(T)
        /// without blocking. </summary>
        /// <returns>the first element of the queue, or default(T) if empty</returns>
        public T Get()
        {
            // For value types, default(T) cannot be told apart from a stored default; use IsEmpty
            // or Wait where that matters.
            T element = default(T);
            synchronized(() => 
            {
                if (m_list.First != null)
                {
                    element = m_list.First.Value;
                    m_list.RemoveFirst();
                }
            });
            return element;
        }

        public bool Wait(out T _element, int _timeout) // in ms
        {
            // Polls in slices of _timeout / 2, so the overall wait can go up to about half a
            // timeout past _timeout. A _timeout of 0 or 1 tries once and then waits 0 ms.
            Clock clock = new Clock(true);
            func _dequeue_fn = null;
            bool result = false;  // don't shallow it, default init is needed
            T elem = default(T);
            do
            {
                // The delegate is built once and reused on later loops; it captures elem and
                // result.
                if (_dequeue_fn == null) _dequeue_fn = delegate()
                {
                    if (m_list.Count > 0)
                    {
                        if (m_list.First != null)
                        {
                            elem = m_list.First.Value;
                            m_list.RemoveFirst();
                            result = true;
                        }
                    }
                };
                synchronized(_dequeue_fn);
                if (result == true)
                {
                    break;
                }
                m_event.WaitOne(_timeout / 2, false);
            } while ((long)clock.TotalMilliseconds < _timeout);
            _element = elem;
            return result;
        }

        public bool Wait(out T _element, WaitHandle _cancelEvent)
        {
            // The cancel handle comes first, so WaitAny returns index 0 for it, and it wins when
            // both are signalled together.
            WaitHandle[] waitHandles = { _cancelEvent, m_event };
            func _dequeue_fn = null;
            bool result = false;
            T elem = default(T);
            while (true)
            {
                if (_dequeue_fn == null) _dequeue_fn = delegate()
                {
                    if (m_list.Count > 0)
                    {
                        if (m_list.First != null)
                        {
                            elem = m_list.First.Value;
                            m_list.RemoveFirst();
                            result = true;
                        }
                    }
                };
                synchronized(_dequeue_fn);
                if (result == true)
                {
                    break;
                }
                // Cancellation is checked only after a failed dequeue, so items already queued are
                // still taken before cancel is honoured.
                if (0 == WaitHandle.WaitAny(waitHandles))
                {
                    break;
                }
            } // endwhile
            _element = elem;
            return result;
        }

        /// <summary> also called from the main consumer thread.
        /// Gets the first element from the queue without
        /// removing it. Use IsEmpty() if you are unsure
        /// if the queue is empty. </summary>
        /// <returns>the first element of the queue, or default(T) if empty</returns>
        public T Head()
        {
            T element = default(T);
            synchronized(() => 
            {
                if (m_list.First != null)
                {
                    // Peeks without removing; as with Get, an empty queue and a stored default(T)
                    // look the same.
                    element = m_list.First.Value;
                }
            });
            return element;
        }

        /// <summary> also called from the main consumer thread.
        /// Return true, if the queue is empty </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            bool empty = false;
            synchronized(() => { empty = (m_list.Count == 0); });
            return empty;
        }

        /// <summary> also called from the main consumer thread.
        /// Return true, if the queue contains _element </summary>
        /// <returns></returns>
        public bool Contains(T _element)
        {
            bool contains = false;
            synchronized(() => { contains = m_list.Contains(_element); });
            return contains;
        }

        /// <summary> also called from the main consumer thread.
        /// Drops all elements from the queue </summary>
        /// <returns></returns>
        public void Clear()
        {
            synchronized(() => { m_list.Clear(); });
        }
        #endregion
    }  // end_class TSQue.
}
