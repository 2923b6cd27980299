/*
 * Keeps a small cache of reusable objects so callers can reuse instances instead of building new
 * ones through the factory. A single fast field is checked first, then a fixed array of slots.
 * Allocate claims items with compare-exchange so two threads cannot take the same object, and
 * falls back to the factory when nothing is cached. Free fills the fast field or the first empty
 * slot with plain writes.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Zalvedor.Core.Memory
{
    // Respresents a pool of reusable objects

    /// <summary>You are responsible for cleaning up objects on freeing/allocating</summary>
    public class ObjectPool<T> where T : class
    {
        private T _firstItem;
        private readonly Slot[] _items;
        private readonly Factory _factory;

        public delegate T Factory();

        /// <summary>
        /// The default capacity is twice the processor count, counting the fast field plus the
        /// slots.
        /// </summary>
        public ObjectPool(Factory factory) : this(factory, Environment.ProcessorCount * 2)
        {
        }

        public ObjectPool(Factory factory, int size)
        {
            _factory = factory;
            // One item lives in the fast field, so only size - 1 slots are needed; size must be at
            // least 1 for this array to be created.
            _items = new Slot[size - 1];
        }

        private T CreateInstance()
        {
            return _factory();
        }

        /// <summary>Take an item from the pool or allocate a new one if pool is empty.</summary>
        public T Allocate()
        {
            var inst = _firstItem;
            // If another thread takes the first item between the read and the compare-exchange,
            // the exchange returns a different value and the slow path is used instead.
            if (inst == null || inst != Interlocked.CompareExchange(ref _firstItem, null, inst))
            {
                inst = AllocateSlow();
            }

            return inst;
        }

        private T AllocateSlow()
        {
            var items = _items;

            for (var i = 0; i < items.Length; i++)
            {
                var inst = items[i].Value;
                if (inst != null)
                {
                    // The slot is only claimed if it still holds the same object that was read,
                    // otherwise the scan moves on.
                    if (inst == Interlocked.CompareExchange(ref items[i].Value, null, inst))
                    {
                        return inst;
                    }
                }
            }

            return CreateInstance();
        }

        /// <summary>Return item to the pool.</summary>
        public void Free(T obj)
        {
            if (_firstItem == null)
            {
                _firstItem = obj;
                return;
            }

            FreeSlow(obj);
        }

        private void FreeSlow(T inst)
        {
            var items = _items;
            // When every slot is full the object is not stored and is left to the garbage
            // collector.
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].Value == null)
                {
                    items[i].Value = inst;
                    return;
                }
            }
        }

        [Conditional("DEBUG")]
        internal void TraceItem(T inst1, T inst2 = null)
        {
        }

        [Conditional("DEBUG")]
        private void AssertNotInPool(object inst)
        {
            var items = _items;
            for (int i = 0; i < items.Length; i++)
            {
                var value = items[i].Value;
                if (value == null)
                {
                    return;
                }
            }
        }

        [DebuggerDisplay("{Value,nq}")]
        private struct Slot
        {
            internal T Value;
        }
    }
}
