/*
 * Wraps a HashSet so each ICollection member runs under one private lock object, making each
 * single call such as Add, Remove, Contains or Count atomic.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ChuckCore.Perform.StateFactories.Factories
{
    /// <summary>
    /// A set whose every operation is guarded by a single lock.
    /// </summary>
    internal sealed class SynchronizedSet<T> : ICollection<T>
    {
        private readonly ISet<T> m_oItems = new HashSet<T>();
        private readonly object m_oSyncRoot = new object();

        public SynchronizedSet()
        {
        }

        /// <summary>
        /// A duplicate leaves the set unchanged; the bool from ISet.Add is discarded, so callers
        /// cannot tell whether the item was new.
        /// </summary>
        public void Add(T item)
        {
            lock (GetSyncRoot())
            {
                m_oItems.Add(item);
            }
        }

        public void Clear()
        {
            lock (GetSyncRoot())
            {
                m_oItems.Clear();
            }
        }

        public bool Contains(T item)
        {
            lock (GetSyncRoot())
            {
                return m_oItems.Contains(item);
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (GetSyncRoot())
            {
                m_oItems.CopyTo(array, arrayIndex);
            }
        }

        public bool Remove(T item)
        {
            lock (GetSyncRoot())
            {
                return m_oItems.Remove(item);
            }
        }

        public int Count
        {
            get
            {
                lock (GetSyncRoot())
                {
                    return m_oItems.Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get
            {
                lock (GetSyncRoot())
                {
                    return m_oItems.IsReadOnly;
                }
            }
        }

        /// <summary>
        /// Exposes the same monitor the members use, so a caller can lock it around several calls;
        /// Monitor locks are reentrant, so members still work inside that lock.
        /// </summary>
        public object GetSyncRoot()
        {
            return m_oSyncRoot;
        }

        public bool IsSynchronized()
        {
            return true;
        }

        /// <summary>
        /// The lock is released as soon as the enumerator is returned, so a caller iterating while
        /// others write should hold GetSyncRoot for the whole loop.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            lock (GetSyncRoot())
            {
                return m_oItems.GetEnumerator();
            }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            lock (GetSyncRoot())
            {
                return m_oItems.GetEnumerator();
            }
        }
    }
}
