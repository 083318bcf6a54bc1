/*
 * Sets this AudioSource's volume from its distance to nearby waterfalls. Every 0.5 s it gathers
 * colliders tagged "Waterfall" within the source's maxDistance and averages their positions. Each
 * frame it eases the volume toward a linear falloff of the distance to that average.
 */
using System.Collections.Generic;
using UnityEngine;

namespace View.Audio
{
    public class WaterfallAudioManager : MonoBehaviour
    {
        private float _sphereCastTimer = .5f;
        private Vector3 _waterfallCoM = Vector3.zero;
        private List<GameObject> _currentlyInRange = new List<GameObject>();
        [SerializeField]private float maxVolume;
        [SerializeField]private AudioSource audioSource;

        void Awake()
        {
            _waterfallCoM = Vector3.zero;
            _currentlyInRange = new List<GameObject>();
        }

        private void Update()
        {
            _sphereCastTimer -= Time.deltaTime;
            if (_sphereCastTimer < 0)
            {
                _sphereCastTimer = .5f;
                var hitColliders = Physics.OverlapSphere(transform.position, audioSource.maxDistance);
                var overlappingWaterfalls = 0;
                _waterfallCoM = Vector3.zero;
                _currentlyInRange = new List<GameObject>();
                foreach (var hitCollider in hitColliders)
                {
                    if (hitCollider.gameObject.tag.Equals("Waterfall"))
                    {
                        overlappingWaterfalls++;
                        _waterfallCoM += hitCollider.transform.position;
                        _currentlyInRange.Add(hitCollider.gameObject);
                    }
                }

                _waterfallCoM /= overlappingWaterfalls;
            }

            var distance = Vector3.Distance(transform.position, _waterfallCoM);
            var targetVolume = 0f;
            // With no waterfall in range the average is not used and the target stays 0.
            if (_currentlyInRange.Count > 0)
            {
                // Worked example: maxVolume 1, minDistance 1, maxDistance 10 and distance 6 give 1
                // × (1 − 5/10) = 0.5.
                targetVolume = maxVolume * (1f - (distance - audioSource.minDistance) / audioSource.maxDistance);
            }
            
            var currentVolume = audioSource.volume;
            // Volume moves by at most 0.02 per second, so going from 0 to 0.5 takes 25 s.
            var speed = .02f * Time.deltaTime;
            var newVolume = targetVolume > currentVolume  ? Mathf.Min(currentVolume + speed, targetVolume) : Mathf.Max(currentVolume - speed, targetVolume);
            audioSource.volume = newVolume;
        }
    }
}
