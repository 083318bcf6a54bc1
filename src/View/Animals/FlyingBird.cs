/*
 * Animates one bird: at wake-up it sets a random trigger and starts the Glide state at a random
 * point. Update then swaps animations every 5 to 9 seconds and eases the bird's local height
 * toward a target that is re-picked from minMaxHeight every 4 seconds, after a random first delay.
 */
using Framework;
using UnityEngine;

namespace View.Animals
{
    public class FlyingBird : MonoBehaviour
    {
        [SerializeField] public float spawnChance = 0;

        private float heightChangeSpeed = 0.25f;
        private FloatRange minMaxHeight = new FloatRange(-0.3f, 0.3f);
        private float _changeAnimTimer = 10;
        private float targetHeight = 0;
        private Animator _animator = null;

        private void Awake ()
        {
            targetHeight = 0;
            _animator = GetComponent<Animator>();
            PlayRandomAnimation();
            _animator.Play("Glide", 0, Random.Range(0f, 1f));
            
            InvokeRepeating("AdjustHeightTarget", 4 * Random.value, 4);
        }

        private void Update ()
        {
            _changeAnimTimer -= Time.deltaTime;
            if (_changeAnimTimer < 0)
            {
                PlayRandomAnimation();
            }

            if (transform.position.y != targetHeight)
            {
                // Lerps by 0.25 × deltaTime of the remaining gap each frame, about 0.4% per frame
                // at 60 fps, so the height eases in exponentially rather than at a fixed speed.
                transform.localPosition = new Vector3(transform.localPosition.x, Mathf.Lerp(transform.localPosition.y, targetHeight, heightChangeSpeed * Time.deltaTime), transform.localPosition.z);
            }
        }

        private void PlayRandomAnimation ()
        {
            float rand = Random.value;
            // Each trigger has about a 30% chance; in the remaining 10% no trigger is set, but the
            // timer is still reset.
            if (rand < 0.3f)
            {
                _animator.SetTrigger("Flapping");
            }
            else if (rand < 0.6f)
            {
                _animator.SetTrigger("Glide1");
            }
            else if (rand < 0.9f)
            {
                _animator.SetTrigger("Glide2");
            }
            // The integer overload is used, so the next change comes after a whole 5 to 9 seconds.
            _changeAnimTimer = Random.Range(5, 10);
        }

        public void PlaySound (string str)
        {
            
        }

        private void AdjustHeightTarget ()
        {
            targetHeight = minMaxHeight.ChooseRandom();
        }
    }
}
