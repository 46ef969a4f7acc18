using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ChuckCore.Collections
{
    /// <summary>
    /// A list whose every operation is guarded by a single lock. Enumerating walks a copy taken
    /// under the lock, so the list may change while a caller enumerates.
    /// </summary>
    public sealed class SynchronizedList<T> : IList<T>
    {
        private readonly List<T> m_oItems;
        /// <summary>
        /// The single lock behind every member. A caller that locks SyncRoot can run several calls
        /// as one step, for example Count and then the indexer, without another thread changing the
        /// list in between.
        /// </summary>
        private readonly object m_oSyncRoot = new object();

        public SynchronizedList()
        {
            m_oItems = new List<T>();
        }

        public SynchronizedList(int capacity)
        {
            m_oItems = new List<T>(capacity);
        }

        /// <summary>
        /// Monitor locks are reentrant, so members may still be called while a caller holds this
        /// lock.
        /// </summary>
        public object SyncRoot
        {
            get { return m_oSyncRoot; }
        }

        public T this[int index]
        {
            get
            {
                // An index checked against an earlier Count can be out of range by now unless the
                // caller held SyncRoot across both calls.
                lock (SyncRoot)
                {
                    return m_oItems[index];
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    m_oItems[index] = value;
                }
            }
        }

        public int Count
        {
            get
            {
                lock (SyncRoot)
                {
                    return m_oItems.Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            lock (SyncRoot)
            {
                m_oItems.Add(item);
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            lock (SyncRoot)
            {
                // The sequence is enumerated while the lock is held, so a slow sequence holds up
                // every other caller.
                m_oItems.AddRange(items);
            }
        }

        public void Clear()
        {
            lock (SyncRoot)
            {
                m_oItems.Clear();
            }
        }

        public bool Contains(T item)
        {
            lock (SyncRoot)
            {
                return m_oItems.Contains(item);
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (SyncRoot)
            {
                m_oItems.CopyTo(array, arrayIndex);
            }
        }

        public int IndexOf(T item)
        {
            lock (SyncRoot)
            {
                return m_oItems.IndexOf(item);
            }
        }

        public void Insert(int index, T item)
        {
            lock (SyncRoot)
            {
                m_oItems.Insert(index, item);
            }
        }

        public bool Remove(T item)
        {
            lock (SyncRoot)
            {
                return m_oItems.Remove(item);
            }
        }

        public void RemoveAt(int index)
        {
            lock (SyncRoot)
            {
                m_oItems.RemoveAt(index);
            }
        }

        /// <summary>
        /// The elements that are of type TOut, in list order.
        /// </summary>
        public List<TOut> GetListOfType<TOut>()
        {
            lock (SyncRoot)
            {
                // OfType drops null elements, since null is of no type.
                return m_oItems.OfType<TOut>().ToList();
            }
        }

        public List<T> GetCopyOfElements()
        {
            lock (SyncRoot)
            {
                return new List<T>(m_oItems);
            }
        }

        /// <summary>
        /// Walks a snapshot: later changes aren't seen, and each enumeration copies the whole list.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return GetCopyOfElements().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
