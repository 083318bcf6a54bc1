// Replacement for the BitCode platform library: AutoComponentPrefabPool<T>, a pool of inactive copies of a prefab component that creates more when empty.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BitCode.Pooling
{
    public class AutoComponentPrefabPool<T> : IPool where T : Component, IPoolable
    {
        private readonly T prefab;
        private readonly Action<T> onCreate;
        private readonly Action<T> onGet;
        private readonly Stack<T> available = new Stack<T>();

        /// <summary>
        /// Creates initialSize copies at once. onCreate runs once for each new copy, onGet each time a
        /// copy is handed out.
        /// </summary>
        public AutoComponentPrefabPool(T prefab, Action<T> onCreate = null, Action<T> onGet = null, int initialSize = 0)
        {
            this.prefab = prefab;
            this.onCreate = onCreate;
            this.onGet = onGet;
            Grow(initialSize);
        }

        /// <summary>
        /// Copies waiting in the pool.
        /// </summary>
        public int AvailableCount => available.Count;

        /// <summary>
        /// Adds count new inactive copies of the prefab, each owned by this pool.
        /// </summary>
        public void Grow(int count)
        {
            for (int i = 0; i < count; i++)
            {
                T item = UnityEngine.Object.Instantiate(prefab);
                item.Owner = this;
                item.gameObject.SetActive(false);
                onCreate?.Invoke(item);
                available.Push(item);
            }
        }

        /// <summary>
        /// Hands out a waiting copy, active; an empty pool first creates one.
        /// </summary>
        public T Get()
        {
            if (available.Count == 0)
            {
                Grow(1);
            }

            T item = available.Pop();
            item.gameObject.SetActive(true);
            onGet?.Invoke(item);
            return item;
        }

        /// <summary>
        /// Deactivates the copy and keeps it for the next Get.
        /// </summary>
        public void Return(T item)
        {
            item.gameObject.SetActive(false);
            available.Push(item);
        }
    }
}
