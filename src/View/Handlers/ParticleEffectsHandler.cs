/*
 * Spawns particle effect prefabs at world positions for tile, building and terrain events. Dust
 * and recycle effects choose a prefab from the footprint size. Dust, plant and tree instances are
 * destroyed after 5 seconds and eruptions after 10; splash, distortion, radiation, recycle and
 * aurora instances are not destroyed by this code, and the aurora is returned to the caller.
 * Eruption effects are rate-limited by a cooldown that Update counts down every frame.
 */
using System;
using Framework;
using Model;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using Random = UnityEngine.Random;

namespace View.Handlers
{
    public class ParticleEffectsHandler : MonoSingleton<ParticleEffectsHandler>
    {
        #region Particle prefabs
        [SerializeField] private ParticleSystem dustPoof1X1;
        [SerializeField] private ParticleSystem dustPoof2X2;
        [SerializeField] private ParticleSystem dustPoof3X3;
        [SerializeField] private ParticleSystem tinyDustPoof;
        [SerializeField] private ParticleSystem waterSplash1X1;
        [SerializeField] private ParticleSystem newPlant1X1;
        [SerializeField] private ParticleSystem newTree1X1;
        [SerializeField] private ParticleSystem greeneryLeaves1X1;
        [SerializeField] private ParticleSystem distortion;
        [SerializeField] private ParticleSystem recycleBuilding1x1;
        [SerializeField] private ParticleSystem recycleBuilding2x2;
        [SerializeField] private ParticleSystem recycleBuilding3x3;
        [SerializeField] private ParticleSystem fissureEruptEffect;
        [SerializeField] private ParticleSystem auroraEffect;
        [SerializeField] private ParticleSystem radiationCollapseEffect;
        #endregion

        /// <summary>
        /// Chooses the poof played by PlayParticleEffectTypePoof; None and Leaves play nothing.
        /// </summary>
        public enum ParticleEffectType
        {
            None,
            Dust,
            Leaves,
            NewPlant,
            NewTree
        }

        /// <summary>
        /// Seconds until another eruption may play. It starts at 0 and goes negative as Update
        /// subtracts frame time.
        /// </summary>
        private float _eruptCooldown = 0;
        
        private void Update()
        {
            _eruptCooldown -= Time.deltaTime;
        }

        /// <summary>
        /// Call this when deleting a tile type
        /// </summary>
        /// <param name="type">Tile type to delete</param>
        /// <param name="location">Pos of tile</param>
        /// <param name="size">Size of tile</param>
        public void PlayTypePoof(Model.Type type, Vector3 location, int size)
        {
            // River tiles of size 1 splash instead of raising dust; larger river tiles still get
            // the dust poof for their size.
            if (type.ContainsRiver() && size == 1)
            {
                PlayWaterSplash1X1(location);
                return;
            }

            PlayDustPoof(location, size);
        }

        public void PlayParticleEffectTypePoof(ParticleEffectType type, Vector3 location, int size)
        {
            switch (type)
            {
                case ParticleEffectType.None:
                    break;
                case ParticleEffectType.Dust:
                    PlayDustPoof(location, size);
                    break;
                case ParticleEffectType.NewPlant:
                    // The plant effect plays only when its prefab is assigned; otherwise nothing
                    // happens.
                    if (newPlant1X1)
                    {
                        PlayPlantPoof(location, size);
                    }
                    break;
                case ParticleEffectType.NewTree:
                    PlayTreePoof(location, size);
                    break;
                case ParticleEffectType.Leaves:
                    break;
                // A value outside the enum throws rather than silently doing nothing.
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public void PlayWaterSplash1X1(Vector3 location)
        {
            Instantiate(waterSplash1X1).transform.position = location;
        }

        /// <summary>
        /// Plays a puff of smoke!
        /// </summary>
        /// <param name="location">Where the smoke of smokeness occurs</param>
        public void PlayDustPoof(Vector3 location, int size = 1)
        {
            // Sizes 1 to 3 get their own prefab; 0, negative sizes and anything above 3 fall back
            // to the tiny poof.
            ParticleSystem particle;
            switch (size)
            {
                case 0:
                    particle = tinyDustPoof;
                    break;
                case 1:
                    particle = dustPoof1X1;
                    break;
                case 2:
                    particle = dustPoof2X2;
                    break;
                case 3:
                    particle = dustPoof3X3;
                    break;
                default:
                    particle = tinyDustPoof;
                    break;
            }

            var poof = Instantiate(particle);
            poof.transform.position = location;

            Destroy(poof.gameObject, 5f);
        }

        public void PlayRadiationStoreBreak(Vector3 location)
        {
            Instantiate(radiationCollapseEffect).transform.position = location;
        }

        public void PlayPlantPoof(Vector3 location, int size)
        {
            var poof = Instantiate(newPlant1X1);
            poof.transform.position = location;
            Destroy(poof.gameObject, 5);
        }

        public void PlayTreePoof(Vector3 location, int size)
        {
            var poof = Instantiate(newTree1X1);
            poof.transform.position = location;
            Destroy(poof.gameObject, 5);
        }

        public void PlayDistortion(Vector3 pos)
        {
            Instantiate(distortion).transform.position = pos;
        }

        /// <summary>
        /// Size 3 and above uses the 3x3 prefab, size 2 the 2x2 prefab, and 1, 0 or negative sizes
        /// the 1x1 prefab.
        /// </summary>
        public void PlayBuildingRecyclePoof(Vector3 pos, int size)
        {
            ParticleSystem poof;
            if (size >= 3)
            {
                poof = Instantiate(recycleBuilding3x3);
            }
            else if (size == 2)
            {
                poof = Instantiate(recycleBuilding2x2);
            }
            else
            {
                poof = Instantiate(recycleBuilding1x1);
            }

            poof.transform.position = pos;
        }

        public void PlayFissureEruptEffect(Vector3 location)
        {
            // After an eruption the cooldown is 1 s, so at 60 fps about 60 frames pass before the
            // next one can play; calls in between are dropped, not queued.
            if (_eruptCooldown < 0)
            {
                var volcaniNoises = Instantiate(fissureEruptEffect);
                // Spawned 0.75 units below the given point.
                volcaniNoises.transform.position = location.PlusY(-0.75f);
                Destroy(volcaniNoises.gameObject, 10f);
                _eruptCooldown = 1f;
            }
        }

        public ParticleSystem PlayAuroraEffect(Vector3 location)
        {
            var aurora = Instantiate(auroraEffect);
            // Height is fixed at 10 whatever the given y is; the caller receives the instance and
            // owns its lifetime.
            aurora.transform.position = location.WithY(10f);
            return aurora;
        }
    }
}
