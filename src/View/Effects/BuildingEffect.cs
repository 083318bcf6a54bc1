/*
 * Turns on a set of effect objects after a configured delay once PlayEffect is called.
 */
using UnityEngine;

namespace View.Effects
{
    public class BuildingEffect : MonoBehaviour
    {
        [SerializeField] private float delay;
        [SerializeField] private GameObject[] effects;
        
        public void PlayEffect()
        {
            // Each call schedules another activation by method name, and null entries in the array
            // are skipped when it fires.
            Invoke(nameof(PlayPrivate), delay);
        }

        private void PlayPrivate()
        {
            foreach (var e in effects)
                if (e != null)
                    e.SetActive(true);
        }
    }
}
