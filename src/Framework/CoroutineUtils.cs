using System;
using System.Collections;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// Runs coroutines on a host object that survives scene loads, so a routine keeps going when
    /// the component that started it is destroyed or disabled.
    /// </summary>
    public static class CoroutineUtils
    {
        private class CoroutineHost : MonoBehaviour
        {
        }

        private static CoroutineHost _host;

        private static CoroutineHost Host
        {
            get
            {
                if (_host == null)
                {
                    var go = new GameObject("CoroutineUtils");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    _host = go.AddComponent<CoroutineHost>();
                }
                return _host;
            }
        }

        /// <summary>
        /// Called as CoroutineUtils.StartCoroutine(routine) or as routine.StartCoroutine().
        /// </summary>
        public static Coroutine StartCoroutine(this IEnumerator routine)
        {
            return Host.StartCoroutine(routine);
        }

        public static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null && _host != null)
            {
                _host.StopCoroutine(coroutine);
            }
        }

        /// <summary>
        /// A routine that waits the given seconds of scaled time and then runs the action.
        /// </summary>
        public static IEnumerator AfterSeconds(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action?.Invoke();
        }

        /// <summary>
        /// Starts AfterSeconds on the host.
        /// </summary>
        public static Coroutine AfterSecondsRoutine(float seconds, Action action)
        {
            return StartCoroutine(AfterSeconds(seconds, action));
        }
    }
}
