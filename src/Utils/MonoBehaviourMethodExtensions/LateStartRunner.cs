using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils.MonoBehaviourMethodExtensions
{
    /// <summary>
    /// Calls LateStart once on every live component that implements ILateStart. A request, made
    /// when a singleton wakes, makes the runner look for new ones in the next Update, when the
    /// Start methods of the objects loaded with the scene have run and before the scene's own
    /// first Update can deactivate any of them (the persistent runner updates first).
    /// </summary>
    public class LateStartRunner : MonoBehaviour
    {
        private static LateStartRunner _runner;

        private static readonly HashSet<ILateStart> Called = new HashSet<ILateStart>();

        private bool _requested;

        public static void Request()
        {
            if (_runner == null)
            {
                var go = new GameObject(nameof(LateStartRunner));
                DontDestroyOnLoad(go);
                _runner = go.AddComponent<LateStartRunner>();
            }
            _runner._requested = true;
        }

        private void Update()
        {
            if (!_requested)
            {
                return;
            }
            _requested = false;

            // Entries of destroyed components are dropped so the set does not grow across scenes.
            Called.RemoveWhere(entry => entry as UnityEngine.Object == null);

            foreach (var behaviour in FindObjectsOfType<MonoBehaviour>())
            {
                if (behaviour is ILateStart lateStart && behaviour.isActiveAndEnabled && Called.Add(lateStart))
                {
                    // One failing LateStart must not keep the others from running.
                    try
                    {
                        lateStart.LateStart();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
