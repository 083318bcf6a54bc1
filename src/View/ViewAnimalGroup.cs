/*
 * Shows an AnimalGroup model on the map as a set of spawned individual animals and keeps that view
 * in step with the model. Init places the group on its territory-centre tile, spawns one
 * individual per model count, starts the wandering coroutine on ViewAnimalGroupBehaviour, and
 * registers with AnimalNeedsDock and the ambience sound. Each Update follows moves of the
 * territory centre, rebuilds individuals after a relocation, and adds or removes individuals to
 * match the count. It also refreshes the sad-animal arrow and fades the ambience with happiness.
 * Hover, select and dirty-UI calls drive highlighting, the territory preview and the info panel.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Data;
using DG.Tweening;
using Global;
using Model;
using UnityEngine;
using Framework;
using Utils;
using View.Animals;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using View.UiHelpers;
using View.UiHelpers.AnimalInterface;

namespace View
{
    public class ViewAnimalGroup : MonoBehaviour
    {
        /// <summary>
        /// Weighted pool that SelectIndividualWithData draws each new individual's prefab from.
        /// </summary>
        [SerializeField] private ViewAnimalIndividualWithData[] individualPrefabs;

        [SerializeField]
        private IndividualSelectionMode individualSelectionMode;

        /// <summary>
        /// Random draws every individual independently. ExactSame reuses the first drawn entry for
        /// all later individuals. SameMoveMode limits later draws to prefabs whose MoveMode matches
        /// the first draw.
        /// </summary>
        public enum IndividualSelectionMode
        {
            Random = 0,
            ExactSame = 1,
            SameMoveMode = 2,
        }
        
        public AnimalGroup AnimalGroup { get; private set; }
        public List<ViewAnimalIndividual> Animals { get => _animals; }
        public AnimalType Type => AnimalGroup.type;
        public string Name => AnimalGroup.Name;
        /// <summary>
        /// Converts the integer home tile to a float vector.
        /// </summary>
        public Vector2 HomePoint => new Vector2(_homePoint.x, _homePoint.y);
        public float SpawnTime => spawnTime;
        private int IndividualCount => AnimalGroup.IndividualCount;
        
        private Vector2Int _homePoint;
        private AnimalGroupPanel _animalGroupPanel;
        private ViewAnimalGroupBehaviour _groupBehaviour;
        private List<ViewAnimalIndividual> _animals;
        private AlertArrow _alertArrow;
        /// <summary>
        /// Serialized, but Init overwrites it with the level time at which the group was
        /// initialised.
        /// </summary>
        [SerializeField] private float spawnTime;

        #region ITEM ATTRIBUTES
        /// <summary>
        /// These four fields are read only by GetMovementTypes.
        /// </summary>
        [SerializeField] private AnimalTerritoryTypeCategory movementTypesCategories;
        [SerializeField] private bool movementTypesInheritFromExpandThrough = true;
        [SerializeField] private Model.Type[] movementTypesAdditions;
        [SerializeField] private Model.Type[] movementTypesExclusions;
        #endregion

        private void Awake()
        {
            // Init starts a coroutine on this component, so Awake must have run before Init is
            // called.
            _groupBehaviour = GetComponent<ViewAnimalGroupBehaviour>();
            _animals = new List<ViewAnimalIndividual>();
        }

        public void Init(AnimalGroup animalGroup)
        {
            AnimalGroup = animalGroup;
            // Update compares the cached _homePoint against the model's territory centre to notice
            // when the home has moved.
            _homePoint = animalGroup.TerritoryCenterInt;

            GameplayTile home = MonoSingleton<MapController>.Instance.GetGameplayTile(_homePoint);
            transform.position = home.transform.position;

            //spawn in correct amount of group members
            for (int i = 0; i < IndividualCount; i++)
            {
                InstantiateIndividual();
            }
            
            // Gathers the freshly spawned individuals onto free tiles around the home tile.
            _groupBehaviour.StartCoroutine(_groupBehaviour.UpdateGroupTarget(home));
            
            spawnTime = Time.timeSinceLevelLoad;
            
            AnimalNeedsDock.Instance.AddGroup(this);

            // The ambience starts playing. If the group is not Ideal, it is silenced at once with
            // a zero-length fade, so _ambienceActive matches the sound before Update starts
            // toggling it.
            _ambience = ScriptableObjectSingleton<AudioHolder>.Instance.StartAnimalAmbienceSound(Type, transform);
            _ambienceActive = true;
            if (AnimalGroup.GetCurrentHappinessState() != AnimalNeed.State.Ideal)
            {
                _ambience?.FadeOut(0f);
                _ambienceActive = false;
            }
        }

        private void Update()
        {
            // While visuals are paused, nothing below runs, including count syncing and ambience
            // fades.
            if (!AnimalController.Instance.CanUpdateVisuals)
            {
                return;
            }
            
            //if home has changed at visual level, update it
            if (AnimalGroup.IsRelocationDirty ||
                    (_homePoint - AnimalGroup.TerritoryCenterInt).sqrMagnitude >= 5f)
            {
                // The test uses squared tile distance. A shift of (2,1) gives 5 and moves the
                // group, while (1,1) gives 2 and is ignored.
                _homePoint = AnimalGroup.TerritoryCenterInt;
                GameplayTile newHome = MapController.Instance.GetGameplayTile(_homePoint.x, _homePoint.y);
                var difference = newHome.transform.position - transform.position;
                transform.position = newHome.transform.position;
                // Moving the parent carries its children along, so each child is shifted back by
                // the same difference. The individuals stay at their world positions while the
                // group anchor jumps.
                foreach (Transform individual in transform)
                {
                    individual.position -= difference;
                }
            }

            //update individuals
            if (AnimalGroup.IsRelocationDirty)
            {
                // After a relocation, every individual is destroyed. The count check below then
                // respawns them over the following frames.
                foreach (ViewAnimalIndividual vai in _animals)
                {
                    Destroy(vai.gameObject);
                }
                _animals.Clear();

                AnimalGroup.MarkRelocationDirty(false);
            }

            if (_animals.Count != IndividualCount)
            {
                //if too few, add
                if (_animals.Count < IndividualCount)
                {
                    // Spawns at most five per frame. For example, 12 missing individuals are added
                    // over three frames as 5, 5 and 2.
                    int toAdd = 5;
                    while (_animals.Count < IndividualCount && toAdd > 0)
                    {
                        InstantiateIndividual();
                        toAdd--;
                    }
                }
                //if too many, remove
                else
                {
                    // Surplus individuals are removed from the end of the list and destroyed in
                    // the same frame.
                    while (_animals.Count > IndividualCount)
                    {
                        int index = _animals.Count - 1;
                        ViewAnimalIndividual vai = _animals[index];
                        _animals.RemoveAt(index);
                        Destroy(vai.gameObject);
                    }
                }
            }

            if (AnimalNeedsDock.InstanceExists())
            {
                AnimalNeedsDock.Instance.UpdateInfo(this);
            }

            // In zen mode no arrow is created, and an existing one has its target cleared.
            if (!MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.enableZenMode)
            {
                // The arrow is created only when none is held. Unity's object bool check treats a
                // destroyed arrow as absent, so a new one can be created later.
                if (AnimalGroup.WantsToDespawnSoon && !_alertArrow)
                {
                    _alertArrow = Instantiate(ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.sadAnimalArrow,
                        UIHandler.Instance.uiMarkupLowerParent.transform);
                    _alertArrow.SetTarget(this, Vector3.up);
                }
                else if (_alertArrow && !AnimalGroup.WantsToDespawnSoon)
                {
                    _alertArrow.ClearTarget();
                }
            }
            else if (_alertArrow)
            {
                _alertArrow.ClearTarget();
            }
            
            // Only a change of state triggers a fade, which takes one second in either direction.
            var ideal = AnimalGroup.GetCurrentHappinessState() == AnimalNeed.State.Ideal;

            if (ideal != _ambienceActive)
            {
                if (ideal)
                {
                    _ambience?.FadeIn(1f);
                    _ambienceActive = true;
                }
                else
                {
                    _ambience?.FadeOut(1f);
                    _ambienceActive = false;
                }
            }
        }

        /// <summary>
        /// Locked choices from ExactSame or SameMoveMode. They persist for the group's lifetime,
        /// including respawns after relocation.
        /// </summary>
        private ViewAnimalIndividualWithData _fixedIndividualWithData;
        private ViewAnimalIndividual.MovementMode? _fixedIndividualMovementMode;
        private SoundManager.AmbienceSoundInstance _ambience;
        private bool _ambienceActive;

        /// <summary>
        /// Priority order: a locked prefab, then a weighted draw limited to the locked MoveMode,
        /// then a weighted draw from the full pool. The full draw may set one of the locks,
        /// depending on individualSelectionMode.
        /// </summary>
        private ViewAnimalIndividualWithData SelectIndividualWithData()
        {
            if (_fixedIndividualWithData != null)
            {
                return _fixedIndividualWithData;
            }

            if (_fixedIndividualMovementMode != null)
            {
                // The candidate and weight lists are filled together, so index i of weights
                // belongs to index i of availableIndividuals.
                var availableIndividuals = new List<ViewAnimalIndividualWithData>();
                var weights = new List<float>();
                
                foreach (var info in individualPrefabs)
                {
                    if (info.prefab.MoveMode == _fixedIndividualMovementMode.Value)
                    {
                        availableIndividuals.Add(info);
                        weights.Add(info.weight);
                    }
                }
                
                return RandomUtils.Choose(availableIndividuals, weights);
            }

            float[] individualWeights = new float[individualPrefabs.Length];
            for (var i = 0; i < individualPrefabs.Length; i++)
            {
                individualWeights[i] = individualPrefabs[i].weight;
            }

            var chosen = RandomUtils.Choose(individualPrefabs, individualWeights);
            // In Random mode both locks stay null, so every call draws afresh.
            switch (individualSelectionMode)
            {
                case IndividualSelectionMode.ExactSame:
                    _fixedIndividualWithData = chosen;
                    break;
                case IndividualSelectionMode.SameMoveMode:
                    _fixedIndividualMovementMode = chosen.prefab.MoveMode;
                    break;
            }
            
            return chosen;
        }

        private void InstantiateIndividual()
        {
            var viewAnimalIndividual = SelectIndividualWithData();

            // Interaction-slot animals need a slot with the prefab's tag inside the territory. If
            // none exists, nothing is added, and Update's count check retries on a later frame.
            if (viewAnimalIndividual.prefab.MoveMode == ViewAnimalIndividual.MovementMode.InteractionSlot)
            {
                var possibleSlots = MonoSingleton<AnimalInteractionSlotHandler>.Instance.GetSlotsFromTileRange(
                    viewAnimalIndividual.prefab.InteractionSlotTag, AnimalGroup.GetTerritory());
                
                if (possibleSlots.Count > 0)
                {
                    var slot = RandomUtils.Choose(possibleSlots);
                    // Spawned at the parent's origin, then placed by Initialize on the slot's
                    // tile.
                    var newPRefab = Instantiate(viewAnimalIndividual.prefab, Vector3.zero, Quaternion.identity, transform)
                        .Initialize(this, slot.Tile, slot);
                    _animals.Add(newPRefab);
                    return;
                }
            }
            else
            {
                // Other movement modes spawn on a random territory tile. If no gameplay tile
                // exists there, no individual is added this call.
                Tile tile = AnimalGroup.GetRandomTerritoryPoint();
                GameplayTile gameplayTile = MonoSingleton<MapController>.Instance.GetGameplayTile(tile.x, tile.z);
                if (gameplayTile != null)
                {
                    ViewAnimalIndividual newIndividual =
                        Instantiate(viewAnimalIndividual.prefab, Vector3.zero, Quaternion.identity, transform)
                            .Initialize(this, gameplayTile);
                    
                    ParticleEffectsHandler.Instance.PlayDustPoof(gameplayTile.transform.position);
                    _animals.Add(newIndividual);
                }
            }
        }

        /// <summary>
        /// Only plays the effect and drops the individual from the list; it does not destroy its
        /// GameObject.
        /// </summary>
        public void RemoveIndividualSelf(ViewAnimalIndividual vai)
        {
            ParticleEffectsHandler.Instance.PlayDustPoof(vai.transform.position);
            _animals.Remove(vai);
        }

        public void DespawnIndividuals()
        {
            // Iterates over a copy, because RemoveIndividualSelf removes entries from _animals
            // during the loop.
            foreach (var individual in _animals.ToArray())
            {
                RemoveIndividualSelf(individual);
                Destroy(individual.gameObject);
            }
        }

        public void UpdateIfDirty()
        {
            // Old territory tiles are cleared before the territory is shown again, and the flag is
            // reset, so the refresh happens once per change.
            if (AnimalGroup.IsUiDirty)
            {
                SelectionHandler.Instance.HighlightAnimalGroup(this, Color.green);
                PreviewHandler.Instance.ClearAnimalGroupTiles();
                PreviewHandler.Instance.ShowAnimalGroupTerritory(this);
                if (_animalGroupPanel != null)
                {
                    _animalGroupPanel.UpdateData(true);
                }
                AnimalGroup.MarkUiDirty(false);
            }
        }

        public void HoverOver()
        {
            SelectionHandler.Instance.HighlightAnimalGroup(this, Color.green);
            PreviewHandler.Instance.ShowAnimalGroupTerritory(this);

            // The hover panel is created once and reused on later hovers.
            if (!_animalGroupPanel)
            {
                CreatePanel();
            }
        }

        private void CreatePanel()
        {
            _animalGroupPanel = UIHandler.Instance.CreateAnimalGroupHover(this);
        }

        public void Select()
        {
            AnimalNeedsDock.Instance.ShowInfoFromMap(this);
        }
        
        public void Deselect()
        {
            AnimalNeedsDock.Instance.DeselectGroup(this);
        }
        
        private void OnDestroy()
        {
            // The dock may no longer exist during teardown, so it is checked before the group is
            // unregistered.
            if (AnimalNeedsDock.InstanceExists())
            {
                AnimalNeedsDock.Instance.RemoveGroup(this);
            }

            if (_ambience != null)
            {
                _ambience.StopAndDestroy();
            }
        }

        /// <summary>
        /// Builds the set in a fixed order: the territory's types (or an empty set), then category
        /// types, then additions, and finally exclusions. Because exclusions come last, a type that
        /// is both added and excluded ends up absent.
        /// </summary>
        public HashSet<Model.Type> GetMovementTypes()
        {
            HashSet<Model.Type> movementTypes;
            
            if (movementTypesInheritFromExpandThrough)
            {
                movementTypes = AnimalGroup.Data.territory.GetMovementTypes();
            }
            else
            {
                movementTypes = new HashSet<Model.Type>();
            }
            
            AnimalTerritoryData.UnionTypesWithCategories(movementTypes, movementTypesCategories);

            if (movementTypesAdditions != null)
            {
                movementTypes.UnionWith(movementTypesAdditions);
            }
            
            if (movementTypesExclusions != null)
            {
                movementTypes.ExceptWith(movementTypesExclusions);
            }
            
            return movementTypes;
        }

        public void Validate()
        {
            // An empty or missing pool logs an error and skips validating the prefabs.
            if (individualPrefabs == null || individualPrefabs.Length == 0)
            {
                Debug.LogError("ViewAnimalGroup needs at least one individual prefab", this);
                return;
            }

            foreach (var tiw in individualPrefabs)
            {
                tiw.prefab.Validate();
            }
        }

        /// <summary>
        /// Weights are relative. Entries weighted 1 and 3 are drawn about one time in four and
        /// three times in four.
        /// </summary>
        [System.Serializable]
        public class ViewAnimalIndividualWithData
        {
            public ViewAnimalIndividual prefab;
            public float weight = 1.0f;
        }
    }
}
