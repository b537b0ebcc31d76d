using System;
using System.Collections;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// Keeps which objects are locked under which key. A value of T that is a collection locks
    /// each of its elements (its parts); any other value is a single part. Parts compare by
    /// Equals.
    /// </summary>
    public class LockManager<T>
    {
        #region Fields

        private readonly Dictionary<object, LockId> m_locks = new Dictionary<object, LockId>();

        #endregion

        #region Methods

        /// <summary>
        /// Locks every part of t under key, taking over parts that another key held.
        /// </summary>
        public void Lock(LockId key, T t)
        {
            lock (m_locks)
            {
                foreach (object part in GetParts(t))
                {
                    m_locks[part] = key;
                }
            }
        }

        /// <summary>
        /// Frees every part locked under key.
        /// </summary>
        public void Unlock(LockId key)
        {
            lock (m_locks)
            {
                List<object> parts = new List<object>();
                foreach (KeyValuePair<object, LockId> entry in m_locks)
                {
                    if (entry.Value.Equals(key))
                    {
                        parts.Add(entry.Key);
                    }
                }
                foreach (object part in parts)
                {
                    m_locks.Remove(part);
                }
            }
        }

        public bool IsAnyPartLocked(T t)
        {
            lock (m_locks)
            {
                foreach (object part in GetParts(t))
                {
                    if (m_locks.ContainsKey(part))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when t has parts and key locks all of them.
        /// </summary>
        public bool IsEveryPartLocked(LockId key, T t)
        {
            lock (m_locks)
            {
                bool any = false;
                foreach (object part in GetParts(t))
                {
                    LockId holder;
                    if (!m_locks.TryGetValue(part, out holder) || !holder.Equals(key))
                    {
                        return false;
                    }
                    any = true;
                }
                return any;
            }
        }

        private static IEnumerable<object> GetParts(T t)
        {
            IEnumerable parts = t as IEnumerable;
            if (null == parts || t is string)
            {
                if (null != t)
                {
                    yield return t;
                }
                yield break;
            }
            foreach (object part in parts)
            {
                yield return part;
            }
        }

        #endregion
    }
}
