// Stand-in for the Input System's utilities: ReadOnlyArray<T> (a read-only view of an array) and the observable helper CallOnce.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] m_Array;

        public ReadOnlyArray(TValue[] array) { m_Array = array; }

        public int Count => m_Array?.Length ?? 0;
        /// <summary>
        /// An index out of range throws the array's own IndexOutOfRangeException in this stub,
        /// where the Input System's ReadOnlyArray throws ArgumentOutOfRangeException.
        /// </summary>
        public TValue this[int index] => m_Array[index];

        public IEnumerator<TValue> GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return m_Array[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Observable
    {
        /// <summary>Calls the action for the next value only.</summary>
        public static IDisposable CallOnce<TValue>(this IObservable<TValue> source, Action<TValue> action)
        {
            var observer = new OnceObserver<TValue>(action);
            observer.Subscription = source.Subscribe(observer);
            return observer.Subscription;
        }

        sealed class OnceObserver<TValue> : IObserver<TValue>
        {
            readonly Action<TValue> m_Action;
            bool m_Done;
            public IDisposable Subscription;

            public OnceObserver(Action<TValue> action) { m_Action = action; }

            public void OnNext(TValue value)
            {
                if (m_Done) return;
                m_Done = true;
                Subscription?.Dispose();
                m_Action(value);
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }
}
