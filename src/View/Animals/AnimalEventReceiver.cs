/*
 * Lets an object below a ViewAnimalIndividual play that animal's sounds and particle effects at
 * its own position. The individual is found in its parents once, at Start.
 */
using UnityEngine;
using Data;
using Framework;

namespace View.Animals
{
    public class AnimalEventReceiver : MonoBehaviour
    {
        ViewAnimalIndividual _animalIndividual;
        
        void Start()
        {
            // GetComponentInParent also checks this object itself. PlaySound depends on this
            // lookup having run and found an individual.
            _animalIndividual = GetComponentInParent<ViewAnimalIndividual>();
        }
        public void PlaySound(string soundName)
        {          
            
            ScriptableObjectSingleton<AudioHolder>.Instance.PlayAnimalAnimationSound(
                _animalIndividual.animalType,
                soundName,
                transform.position);
        }
        
        /// <summary>
        /// Plays the ParticleSystem on a child found by that name. An unknown name is ignored, but
        /// the found child must carry a ParticleSystem.
        /// </summary>
        public void PlayParticle(string particleName)
        {
            if (transform == null)
            {
                return;
            }
            
            if (transform.FindInChildren(particleName) == null)
            {
                return;
            }

            var particle = transform.FindInChildren(particleName).GetComponent<ParticleSystem>();
            particle.Play();
        }

        /// <summary>
        /// Spawns a separate instance and destroys it 0.1 s after the duration of the first
        /// ParticleSystem in its hierarchy; for example, a 2 s system is removed after 2.1 s.
        /// </summary>
        public void PlayParticleObject(GameObject particlePrefab)
        {
            if (particlePrefab == null)
            {
                return;
            }
            var particle = Instantiate(particlePrefab, transform.position, Quaternion.identity);
            float lifeTime = particle.GetComponentInChildren<ParticleSystem>().main.duration;
            Destroy(particle, lifeTime + 0.1f);
        }
        
        
    }
}
