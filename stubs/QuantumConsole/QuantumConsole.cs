// Stand-in for Quantum Console (QFSW.QC): the developer console component, which only tracks whether it is open.
using UnityEngine;

namespace QFSW.QC
{
    public class QuantumConsole : MonoBehaviour
    {
        /// <summary>The console in the scene, if any.</summary>
        public static QuantumConsole Instance { get; private set; }

        public bool IsActive { get; private set; }

        protected virtual void Awake()
        {
            if (Instance == null) Instance = this;
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        public void Activate(bool shouldFocus = true)
        {
            IsActive = true;
        }

        public void Deactivate()
        {
            IsActive = false;
        }
    }
}
