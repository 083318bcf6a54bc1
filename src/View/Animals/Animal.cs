/*
 * Represents one placed animal. Init ties it to the gameplay tile under it, builds its
 * BehaviourController and plays spawn effects, and Update then drives that controller every frame.
 * The animal subscribes to its tile's type-change event. If the tile becomes a type the config
 * cannot walk on, EvaluateCurrentTile calls RemoveAnimal, which leaves the herd, plays the despawn
 * effect, drops the subscription and destroys the object. The tile is re-read from the current
 * position only when UpdateCurrentTile is called again.
 */
using Controller.Map;
using Data;
using Framework;
using Model;
using UnityEngine;
using Utils;
using View.Buildings.Tier1;
using View.Handlers;
using View.Tiles;
using View.Tiles.Gameplay;

namespace View.Animals
{
    [SelectionBase]
    public class Animal : MonoBehaviour
    {
        [SerializeField]
        private AnimalType animalTypeType;
        public AnimalType AnimalTypeType => animalTypeType;

        /// <summary>
        /// Can be null when no gameplay tile lies under the animal. _hasCurrentTile records whether
        /// the last lookup found one.
        /// </summary>
        [SerializeField]
        private GameplayTile _currentTile;
        public GameplayTile CurrentTile => _currentTile;
        public bool HasCurrentTile => _hasCurrentTile;
        private bool _hasCurrentTile;

        /// <summary>
        /// Set through SetHerd. RemoveAnimal calls into it, so a herd must be assigned before the
        /// animal is removed.
        /// </summary>
        [SerializeField]
        private Herd currentHerd;
        public Herd CurrentHerd => currentHerd;
        
        public BehaviourController behaviourController;

        public Animator animator;
        public Renderer AnimalRenderer => animalRenderer;

        public GameObject spawnParticlePrefab;
        public GameObject despawnParticlePrefab;

        /// <summary>
        /// Must run before the first Update, because Update uses the behaviourController created
        /// here. The Animator and the first Renderer found among the children are cached for later
        /// calls.
        /// </summary>
        public void Init(AnimalType animalTypeType)
        {
            this.animalTypeType = animalTypeType;
            animator = GetComponent<Animator>();
            animalRenderer = GetComponentInChildren<Renderer>();

            // Subscribes EvaluateCurrentTile to the tile's type changes. That handler reads the
            // AnimalConfig of the behaviour controller created further down.
            UpdateCurrentTile();

            if (GetComponent<AnimalTransparency>())
            {
                GetComponent<AnimalTransparency>().Init(this);
            }

            behaviourController = new BehaviourController();
            behaviourController.Init(this, animalTypeType);

            SpawnAnimalEffects();
        }
        
        /// <summary>
        /// Leaves the herd first, then plays the despawn effect while the object still exists, and
        /// only then destroys it.
        /// </summary>
        public void RemoveAnimal()
        {            
            currentHerd.RemoveAnimalFromHerd(this);
            
            if (gameObject)
            {
                DespawnAnimalEffect();
            }


            // Dropping the subscription stops the tile from calling EvaluateCurrentTile on this
            // destroyed animal when its type changes later.
            if (_currentTile)
            {
                _currentTile.OnTileTypeChangedEvent -= EvaluateCurrentTile;
            }

            Destroy(gameObject);
        }

        private Renderer animalRenderer;

        private void Update()
        {
            behaviourController.EvaluateCurrentBehaviour();
            behaviourController.AdjustScaleToHeight();
        }

        public void SetHerd(Herd herd)
        {
            currentHerd = herd;
        }

        bool _isTransparent;

        /// <summary>
        /// The spawned particle object lives 2 seconds whatever its own duration. A missing prefab
        /// only logs a warning, and the placement sound plays either way.
        /// </summary>
        private void SpawnAnimalEffects()
        {
            if (spawnParticlePrefab != null)
            {
                Destroy(Instantiate(spawnParticlePrefab, new Vector3(transform.position.x, transform.position.y, transform.position.z), Quaternion.identity), 2f);
            }
            else
            {
                Debug.LogWarning($"No spawnParticlePrefab set for {animalTypeType}");
            }

            ScriptableObjectSingleton<Data.AudioHolder>.Instance.PlayAnimalPlacementSound(animalTypeType, transform.position);

        }

        private void DespawnAnimalEffect()
        {
            if (despawnParticlePrefab != null)
            {
                if (gameObject) 
                {
                    Destroy(Instantiate(despawnParticlePrefab, new Vector3(transform.position.x, transform.position.y, transform.position.z), Quaternion.identity), 2f);
                }
            }
            else
            {
                Debug.LogWarning($"No despawnParticlePrefab set for {animalTypeType}");
            }
            
        }
        
        public void UpdateCurrentTile()
        {
            // Unsubscribing from the previous tile first keeps at most one subscription alive, so
            // repeated calls don't make one tile change evaluate the animal several times.
            if (_hasCurrentTile)
            {
                _currentTile.OnTileTypeChangedEvent -= EvaluateCurrentTile;
            }

            _currentTile = MonoSingleton<MapController>.Instance.GetGameplayTile(transform.position.x, transform.position.z);
            if (_currentTile != null)
            {
                _hasCurrentTile = true;
                _currentTile.OnTileTypeChangedEvent += EvaluateCurrentTile;
            }
            else
            {
                _hasCurrentTile = false;
            }
        }

        /// <summary>
        /// Handler for the current tile's type change. The animal stays if the new type is in
        /// either its normal or its alternate walkable list, and is removed otherwise.
        /// </summary>
        public void EvaluateCurrentTile()
        {
            if (behaviourController.AnimalConfig.walkableTypes.Contains(_currentTile.type) || behaviourController.AnimalConfig.altmodeWalkableTypes.Contains(_currentTile.type))
            {
                return;
            }

            RemoveAnimal();
        }

        /// <summary>
        /// Compares the Euclidean distance between cells with the range, inclusive at both ends.
        /// For example, cells (2,3) and (5,7) are 5 apart, which passes for 4..6.
        /// </summary>
        public bool TileIsCorrectDistanceFromAnimal(GameplayTile tile, FloatRange distance)
        {            
            float dist;

            if (_currentTile)
            {
                dist = Vector2Int.Distance(_currentTile.Cell.position, tile.Cell.position);
                return dist >= distance.Min && dist <= distance.Max;
            }
            else
            {                
                // Without a tile, the position is projected onto XZ and rounded to cell
                // coordinates before measuring.
                dist = Vector2Int.Distance(this.transform.position.ToVector2XZ().Rounded(), tile.Cell.position);
                return dist >= distance.Min && dist <= distance.Max;
            }
        }

        public void PlaySound(string soundName)
        {
            ScriptableObjectSingleton<Data.AudioHolder>.Instance.PlayAnimalAnimationSound(animalTypeType, soundName,
            transform.position);
        }

        /// <summary>
        /// An unknown child name is ignored, but a child found under that name must carry a
        /// ParticleSystem.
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
        /// Destroys the spawned copy 0.1 s after the duration of the first ParticleSystem in its
        /// hierarchy; for example, a 1.5 s system is removed after 1.6 s.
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

        /// <summary>
        /// Writes a fresh value from 0 to 1 into the animator float parameter named Random; needs
        /// the animator cached by Init.
        /// </summary>
        public void UpdateAnimationRandomiser()
        {
            var rand = UnityEngine.Random.Range(0f, 1f);
            animator.SetFloat("Random", rand);
        }
        
    }
}
