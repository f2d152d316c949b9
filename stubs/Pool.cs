// Plain stand-in for Unity's UnityEngine.Pool (no rendering): a stack-based object pool with Unity's get/release/max-size rules.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        int CountInactive { get; }
        T Get();
        void Release(T element);
        void Clear();
    }

    public class ObjectPool<T> : IObjectPool<T>, IDisposable where T : class
    {
        private readonly List<T> _inactive;
        private readonly Func<T> _createFunc;
        private readonly Action<T> _actionOnGet;
        private readonly Action<T> _actionOnRelease;
        private readonly Action<T> _actionOnDestroy;
        private readonly bool _collectionCheck;
        private readonly int _maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null)
                throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0)
                throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));

            _inactive = new List<T>(defaultCapacity);
            _createFunc = createFunc;
            _actionOnGet = actionOnGet;
            _actionOnRelease = actionOnRelease;
            _actionOnDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck;
            _maxSize = maxSize;
        }

        /// <summary>
        /// Unlike Unity's ObjectPool, this one has no CountActive. The active count is CountAll
        /// minus CountInactive.
        /// </summary>
        public int CountAll { get; private set; }


        public int CountInactive => _inactive.Count;

        public T Get()
        {
            T element;
            if (_inactive.Count == 0)
            {
                element = _createFunc();
                CountAll++;
            }
            else
            {
                int last = _inactive.Count - 1;
                element = _inactive[last];
                _inactive.RemoveAt(last);
            }
            _actionOnGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            // This checks for a double release whenever collectionCheck is true. Unity documents
            // making this check only in the Editor.
            if (_collectionCheck && _inactive.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");

            _actionOnRelease?.Invoke(element);
            if (CountInactive < _maxSize)
            {
                _inactive.Add(element);
            }
            else
            {
                CountAll--;
                _actionOnDestroy?.Invoke(element);
            }
        }

        public void Clear()
        {
            if (_actionOnDestroy != null)
            {
                foreach (T element in _inactive)
                    _actionOnDestroy(element);
            }
            _inactive.Clear();
            CountAll = 0;
        }

        public void Dispose() => Clear();
    }
}
