/*
 * Fires the EmptyIntoBoat trigger on the first Animator among its children; the trigger name is
 * hashed once for reuse.
 */
using UnityEngine;

namespace View.Buildings.Tier3
{
    public class ViewLoadingPort : MonoBehaviour
    {
        private static readonly int EmptyIntoBoat = Animator.StringToHash("EmptyIntoBoat");

        private Animator _animator;

        private void Awake()
        {
            _animator = GetComponentInChildren<Animator>();
        }

        public void PlayLoadingAnim()
        {
            _animator.SetTrigger(EmptyIntoBoat);
        }
    }
}
