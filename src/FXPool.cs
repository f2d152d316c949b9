/*
 * Keeps inactive instances of one prefab under a shared parent for reuse. The constructor
 * pre-creates preWarm instances, Get takes one from the queue or instantiates a new one when the
 * queue is empty, and Return deactivates and reparents an instance before queuing it again.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CuteRPGPack
{
    public class FXPool
    {
        private readonly GameObject _prefab;
        private readonly Queue<GameObject> _queue;
        private readonly Transform _parent;

        public FXPool(GameObject prefab, int preWarm, Transform parent)
        {
            _prefab = prefab;
            _parent = parent;
            _queue = new Queue<GameObject>(preWarm);

            for (int i = 0; i < preWarm; i++)
                _queue.Enqueue(CreateNew());
        }

        /// <summary>
        /// Objects handed out are inactive; the caller activates them.
        /// </summary>
        public GameObject Get()
        {
            if (_queue.Count > 0)
                return _queue.Dequeue();

            return CreateNew();
        }

        public void Return(GameObject go)
        {
            go.SetActive(false);
            go.transform.SetParent(_parent);
            _queue.Enqueue(go);
        }

        private GameObject CreateNew()
        {
            GameObject go = Object.Instantiate(_prefab, _parent);
            go.SetActive(false);
            return go;
        }
    }
}
