/*
 * Plays a start clip on placement. `Update` then switches to the looping clip once the start clip
 * stops, and disables the component so the check no longer runs.
 */
using UnityEngine;

namespace View.Buildings
{
    public class ViewIgneousHeatsink: MonoBehaviour, ICallOnPlace
    {
        [SerializeField] private AnimationClip startClip;
        [SerializeField] private AnimationClip loopClip;
        [SerializeField] private Animation anim;
        
        /// <summary>
        /// Stays false until placement, so the loop never starts before the start clip.
        /// </summary>
        private bool _canIdle;
        
        public void PlaceBuilding(bool isLoadingFromSave)
        {
            anim.Play(startClip.name);
            _canIdle = true;
        }

        private void Update()
        {
            if (_canIdle && !anim.isPlaying)
            {
                anim.Play(loopClip.name);
                enabled = false;
            }
            
        }
    }
}
