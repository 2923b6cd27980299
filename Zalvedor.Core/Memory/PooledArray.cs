/*
 * Wraps an array rented from an ArrayPool so it can be viewed as spans and handed back exactly
 * once. RentSafe rents the array and records the pool and the clear flag; Return or Dispose gives
 * the array back with that flag.
 */
using System;
using System.Buffers;

namespace Zalvedor.Core.Memory
{
    public ref struct PooledArray<T>
    {
        private bool _clearBeforeReturn;

        private T[] _pooledArray;

        internal PooledArray(ArrayPool<T> owner, T[] pooledArray, bool clearBeforeReturn = false)
        {
            Owner = owner;
            _pooledArray = pooledArray;
            _clearBeforeReturn = clearBeforeReturn;
        }

        public ArrayPool<T> Owner { get; private set; }

        public T[] GetBuffer()
        {
            return _pooledArray;
        }

        /// <summary>
        /// ArrayPool may return a larger array than requested, so this is the real buffer length:
        /// renting 100 can give a longer array.
        /// </summary>
        public int Length => GetBuffer().Length;

        public Span<T> AsSpan()
        {
            return GetBuffer().AsSpan();
        }

        public Span<T> AsSpan(int start)
        {
            return GetBuffer().AsSpan(start);
        }

        public Span<T> AsSpan(int start, int length)
        {
            return GetBuffer().AsSpan(start, length);
        }

        public static implicit operator Span<T>(PooledArray<T> pooledArray)
        {
            return pooledArray.AsSpan();
        }

        public static implicit operator ReadOnlySpan<T>(PooledArray<T> pooledArray)
        {
            return pooledArray.AsSpan();
        }

        public void Return()
        {
            if (Owner != null)
            {
                Owner.Return(_pooledArray, _clearBeforeReturn);
                // Clearing the owner and buffer makes any later Return or Dispose call a no-op, so
                // the array is never returned twice.
                Owner = null;
                _pooledArray = null;
            }
        }

        /// <summary>
        /// A ref struct with a public Dispose method can be used in a using statement, which
        /// returns the array at scope end.
        /// </summary>
        public void Dispose()
        {
            Return();
        }
    }

    public static class ArrayPoolExtensions
    {
        public static PooledArray<T> RentSafe<T>(this ArrayPool<T> pool, int size, bool clearAfterwards = false)
        {
            return new PooledArray<T>(pool, pool.Rent(size), clearAfterwards);
        }
    }
}
