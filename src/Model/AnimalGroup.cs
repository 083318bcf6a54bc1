/*
 * Models one group of animals of one type on a tile map. It holds the group's territory as a tile
 * set, an individual count, and a happiness value that eases toward a target computed from the
 * territory's needs. Each territory change also registers or unregisters the group on the affected
 * Tile objects, so tiles can report which groups cover them. The run methods (UpdateRun,
 * expansion, shrinking, migration, ideal conversion) each do one step, and shrinking and migration
 * drops raise a dirty flag that UpdateTerritoryIfDirty later consumes to split disconnected
 * pieces. Saving goes through Serialize, and loading goes through DeserializePass1 and then
 * DeserializePass2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Global;
using Model.State;
using Sirenix.Serialization;
using UnityEngine;
using Random = UnityEngine.Random;


namespace Model
{
	[Serializable]
	public class AnimalGroup
	{
		/// <summary>
		/// Number of consecutive expansion runs that add no tile before
		/// ShouldTerritoryMigrationStop ends an active migration. With 2, two failed runs in a row
		/// end it.
		/// </summary>
		private const int NonExpansionRunCancelLimit = 2;
		
		public AnimalType type;
		
		/// <summary>
		/// Filled lazily by the Data property from the factory, keyed by type.
		/// </summary>
		private AnimalGroupData _data;
		
		/// <summary>
		/// Localisation key that groupName is resolved from. DeserializePass1 replaces it with a
		/// fresh key when it is empty or unknown to StringsController.
		/// </summary>
		[SerializeField]
		private string nameKey;
		
		[SerializeField]
		public string groupName;
		
		/// <summary>
		/// Coordinate snapshot of _territory, written by Serialize and read by DeserializePass1. It
		/// is not kept in step with the live set between those calls.
		/// </summary>
		[SerializeField]
		private List<Vector2Int> serializedTerritory;
		
		/// <summary>
		/// Live territory. The territory methods pair each add or remove here with
		/// AddAnimalGroupInRange or RemoveAnimalGroupInRange on the tile, so the tile's view stays
		/// consistent.
		/// </summary>
		[NonSerialized]
		private HashSet<Tile> _territory;
		
		/// <summary>
		/// Mean of the tile (x, z) coordinates. It keeps its previous value when the territory
		/// becomes empty, because RecalculateTerritoryCenter returns early.
		/// </summary>
		[NonSerialized]
		private Vector2 _territoryCenter;

		/// <summary>
		/// Recomputed from territory size by UpdateIndividuals on every UpdateRun, so values set by
		/// Absorb or a split last only until the next run.
		/// </summary>
		[SerializeField]
		private int individualCount;
		
		[NonSerialized]
		private bool _isUiDirty;
		
		/// <summary>
		/// Raised when shrinking or a migration drop removes tiles. UpdateTerritoryIfDirty checks
		/// connectivity and then clears it.
		/// </summary>
		[NonSerialized]
		private bool _isTerritoryDirty;
		
		[NonSerialized]
		private bool _isRelocationDirty;
			
		[SerializeField]
		public float aliveTime;
		
		/// <summary>
		/// Per-need values filled by Data.CalculateNeedsAndHappiness. The dictionary stays null
		/// until the first UpdateNeedsAndHappiness, which several getters trigger lazily.
		/// </summary>
		[NonSerialized]
		private Dictionary<AnimalNeed, float> _currentNeedValues;
		
		/// <summary>
		/// Displayed happiness. It moves toward _targetHappiness at Data.happinessUpdateSpeed per
		/// second instead of jumping.
		/// </summary>
		[OdinSerialize]
		[SerializeField]
		private float currentHappiness;

		/// <summary>
		/// Time.time of the last easing step. The gap to the current time scales how far happiness
		/// may move.
		/// </summary>
		[NonSerialized]
		private float _currentHappinessLastUpdate;
		
		[NonSerialized]
		private float _targetHappiness;
		
		/// <summary>
		/// Set only by Kill. It makes both despawn properties true regardless of territory or
		/// timer.
		/// </summary>
		[NonSerialized]
		private bool _iWantToDie;
		
		/// <summary>
		/// float.MaxValue means no countdown is running. Otherwise it is the absolute time at which
		/// the group wants to despawn.
		/// </summary>
		[NonSerialized]
		private float _despawnAtTime;
		
		/// <summary>
		/// A non-null value means a migration is active; the expansion scoring then favours tiles
		/// near this target.
		/// </summary>
		[NonSerialized]
		private Tile _migrationTarget;
		
		/// <summary>
		/// Territory center recorded at the previous migration drop. ShouldTerritoryMigrationStop
		/// compares it with the current center to detect movement.
		/// </summary>
		[NonSerialized]
		private Vector2 _migrationPrevTerritoryCenter;
		
		/// <summary>
		/// Absolute time at which an active migration is stopped, set 60 seconds after it starts.
		/// </summary>
		[NonSerialized]
		private float _migrationTimeout;
		
		/// <summary>
		/// float.MinValue after initialisation marks the first call of RunTerritoryMigration, which
		/// then only starts the cooldown.
		/// </summary>
		[NonSerialized]
		private float _nextMigrationTime;
		
		/// <summary>
		/// Tiles already dropped during the current migration, so the same tile is not dropped
		/// twice. It is cleared whenever a migration starts or stops.
		/// </summary>
		[NonSerialized]
		private HashSet<Tile> _migrationDroppedTiles;
		
		/// <summary>
		/// When true, skips the cooldown and happiness gates before a migration, the prediction
		/// check, and the ideal-target stop.
		/// </summary>
		private bool _debugMigrationForce;
		
		/// <summary>
		/// Consecutive expansion runs that added nothing. Reset to 0 after any successful
		/// expansion.
		/// </summary>
		[NonSerialized]
		private int _runsWithNoExpansion;
		
		/// <summary>
		/// Enables collecting reasons during one expansion run. PrintDebugReasonsForNonExpansion
		/// turns it off again.
		/// </summary>
		[NonSerialized]
		private bool _debugReasonsForNonExpansion;
		
		[NonSerialized]
		private List<string> _debugReasonsForNonExpansionReasons;
		
		/// <summary>
		/// Read through the campaign singleton on each access, so it always reflects the current
		/// game state object.
		/// </summary>
		public AnimalState AnimalState => 
			CampaignStateManager.Instance.GameState.animalState;
		
		public static MapState MapState =>
			CampaignStateManager.Instance.GameState.mapState;

		/// <summary>
		/// The null-coalescing assignment looks the data up once per instance and reuses it
		/// afterwards.
		/// </summary>
		public AnimalGroupData Data =>
			_data ?? (_data = AnimalGroupFactory.GetAnimalGroupDataForType(type));

		public string NameKey => nameKey;
		
		/// <summary>
		/// Resolves the display name from nameKey on the first read while groupName is still empty.
		/// </summary>
		public string Name
		{
			get
			{
				if (groupName.IsNullOrEmpty())
				{
					UpdateAnimalGroupName();
				}
				return groupName;
			}
		}

		public int TerritoryCount => _territory.Count;

		public Vector2 TerritoryCenter => _territoryCenter;
		
		/// <summary>
		/// Rounds each component to the nearest integer, e.g. a center of (2.6, 4.4) gives (3, 4).
		/// </summary>
		public Vector2Int TerritoryCenterInt => Vector2Int.RoundToInt(_territoryCenter);

		public int IndividualCount => individualCount;

		public bool IsUiDirty => _isUiDirty;

		public bool IsTerritoryDirty => _isTerritoryDirty;

		public bool IsRelocationDirty => _isRelocationDirty;

		public Dictionary<AnimalNeed, float> CurrentNeedValues => _currentNeedValues;

		/// <summary>
		/// True when the group was killed, has no tiles, or its countdown has elapsed. With no
		/// countdown, _despawnAtTime is float.MaxValue and the time test is false.
		/// </summary>
		public bool WantsToDespawnNow
		{
			get
			{
				return _iWantToDie || 
				       _territory.Count <= 0 ||
				       _despawnAtTime <= Time.time;
			}
		}

		/// <summary>
		/// Ignores the countdown entirely, so only a kill or an empty territory counts.
		/// </summary>
		public bool WantsToDespawnNowEvenInZenMode
		{
			get
			{
				return _iWantToDie || !(_territory.Count > 0);
			}
		}
		
		/// <summary>
		/// True exactly while a countdown is running, since only UpdateNeedsAndHappiness lowers
		/// _despawnAtTime below float.MaxValue.
		/// </summary>
		public bool WantsToDespawnSoon => _despawnAtTime < float.MaxValue;

		/// <summary>
		/// Remaining countdown seconds, or 0 once despawn is due. With no countdown running it
		/// returns float.MaxValue minus the current time, a very large number.
		/// </summary>
		public float DespawnInSeconds
		{
			get
			{
				if (WantsToDespawnNow)
				{
					return 0f;
				}
				return _despawnAtTime - Time.time;
			}
		}

		/// <summary>
		/// Public entry point, which always performs the warmup.
		/// </summary>
		public AnimalGroup(AnimalType type, HashSet<Tile> territory, int individualCount)
			: this(type, territory, individualCount, true)
		{
		}
		
		/// <summary>
		/// With warmup false, as GetCopyOfState uses it, tiles are not registered and no update
		/// runs. Starting happiness is the midpoint of the adequate and ideal thresholds, e.g. 0.5
		/// and 0.8 give 0.65. The name key depends on Data.category, so Data must resolve from type
		/// first.
		/// </summary>
		private AnimalGroup(AnimalType type, HashSet<Tile> territory, int individualCount, bool warmup = true)
		{
			this.type = type;
			
			_territory = territory;
			
			this.individualCount = individualCount;

			// Must come before UpdateRun, which reads the despawn timer and migration fields this
			// sets.
			InitDefaultUnserializedState();
			
			nameKey = AnimalController.Instance.GetNextGroupNameKey(Data.category);
			
			currentHappiness = (Data.happiness.adequate + Data.happiness.ideal) / 2.0f;
			
			RecalculateTerritoryCenter();
			
			if (warmup)
			{
				// Initialize the territory ranges
				// This is needed because the AddTerritory registers spatially, so we need to
				// to have it all set before we can run the first update logic run
				foreach (Tile tile in territory)
				{
					tile.AddAnimalGroupInRange(this);
				}
			
				// Analyze territory, update needs, determine population
				UpdateRun();
			}
		}

		/// <summary>
		/// Resets the fields that aren't serialized. It is shared by the constructor and
		/// DeserializePass1, so a loaded group starts with no countdown, a first-run migration
		/// marker and empty tracking collections.
		/// </summary>
		private void InitDefaultUnserializedState()
		{
			_despawnAtTime = float.MaxValue;
			_nextMigrationTime = float.MinValue;
			_migrationDroppedTiles = new HashSet<Tile>();
			_debugReasonsForNonExpansionReasons = new List<string>();
		}
		
		/// <summary>
		/// Maps each tile by coordinate into the given mapState, so the copy refers to that map's
		/// tiles. The warmup-free constructor leaves those tiles unregistered and runs no update.
		/// Happiness and aliveTime are then copied over the defaults, but the copy still draws a
		/// new name key.
		/// </summary>
		public AnimalGroup GetCopyOfState(MapState mapState)
		{
			HashSet<Tile> territoryCopy = new HashSet<Tile>();
			foreach (Tile tile in _territory)
			{
				territoryCopy.Add(mapState.GetTile(tile.x, tile.z));
			}

			return new AnimalGroup(type, territoryCopy, individualCount, false)
			{
				currentHappiness = currentHappiness,
				aliveTime = aliveTime
			};
		}

		/// <summary>
		/// Must run before saving, because serializedTerritory otherwise still holds the previous
		/// snapshot.
		/// </summary>
		public void Serialize()
		{
			serializedTerritory = new List<Vector2Int>();
			foreach (Tile t in _territory)
			{
				serializedTerritory.Add(new Vector2Int(t.x, t.z));
			}
		}
		
		/// <summary>
		/// Rebuilds the live territory from coordinates and registers the group on each tile found.
		/// Needs and happiness are not computed here; DeserializePass2 does that once the territory
		/// exists.
		/// </summary>
		public void DeserializePass1()
		{
			InitDefaultUnserializedState();
			
			if (string.IsNullOrEmpty(nameKey) || !StringsController.Instance.ContainsKey(nameKey))
			{
				nameKey = AnimalController.Instance.GetNextGroupNameKey(Data.category);
			}
			
			_territory = new HashSet<Tile>();

			foreach (Vector2Int tile in serializedTerritory)
			{
				Tile tileObj = MapState.GetTile(tile);
				// Coordinates whose tile lookup converts to false are skipped, so a loaded
				// territory can be smaller than the saved one.
				if (tileObj)
				{
					_territory.Add(tileObj);
					tileObj.AddAnimalGroupInRange(this);
				}
			}

			RecalculateTerritoryCenter();
		}

		public void DeserializePass2()
		{
			// Run an update to populate the needs and happy values
			// We have to do this after the territory deserialize because the update needs, etc will use that info
			//      to perform their calculations
			UpdateRun();
		}

		/// <summary>
		/// Yields lazily over the live set, so callers must not add or remove territory while
		/// iterating; the HashSet enumerator throws on modification.
		/// </summary>
		public IEnumerable<Tile> GetTerritory()
		{
			foreach (Tile tile in _territory)
			{
				yield return tile;
			}
		}

		public bool TerritoryContains(Tile t)
		{
			return _territory.Contains(t);
		}

		/// <summary>
		/// Registers the tile with this group. While current happiness is ideal, the new tile also
		/// gets the ideal highlight if it qualifies.
		/// </summary>
		public void AddTerritory(Tile tile)
		{
			_territory.Add(tile);

			tile.AddAnimalGroupInRange(this);

			if (GetCurrentHappinessState() == AnimalNeed.State.Ideal)
			{
				TrySetTileIdealVisuals(tile);
			}
			
			RecalculateTerritoryCenter();
		}
		
		/// <summary>
		/// Unregisters the tile but does not clear any ideal highlight it carries.
		/// </summary>
		public void RemoveTerritory(Tile tile)
		{
			_territory.Remove(tile);

			tile.RemoveAnimalGroupInRange(this);
			
			RecalculateTerritoryCenter();
		}

		/// <summary>
		/// Unregisters and empties the old set before adopting newTerritory. The passed set becomes
		/// the live set itself rather than a copy.
		/// </summary>
		public void UpdateTerritory(HashSet<Tile> newTerritory)
		{
			ClearTerritory();
			
			_territory = newTerritory;

			bool isIdeal = GetCurrentHappinessState() == AnimalNeed.State.Ideal;
			foreach (Tile tile in _territory)
			{
				tile.AddAnimalGroupInRange(this);

				if (isIdeal)
				{
					TrySetTileIdealVisuals(tile);
				}
			}
			
			RecalculateTerritoryCenter();
		}

		/// <summary>
		/// Leaves _territoryCenter at its last value, because the recalculation skips empty
		/// territories.
		/// </summary>
		public void ClearTerritory()
		{
			foreach (Tile tile in _territory)
			{
				tile.RemoveAnimalGroupInRange(this);
			}
			_territory.Clear();
			
			RecalculateTerritoryCenter();
		}
		
		/// <summary>
		/// Random.Range with int arguments excludes the upper bound, so the index is in [0,
		/// Count-1]. ElementAt walks the set linearly and throws when the territory is empty.
		/// </summary>
		public Tile GetRandomTerritoryPoint()
		{
			return _territory.ElementAt(Random.Range(0, _territory.Count));
		}

		/// <summary>
		/// Averages the tile coordinates, e.g. (0,0), (2,0) and (1,3) give (1,1).
		/// </summary>
		private void RecalculateTerritoryCenter()
		{
			if (_territory.Count <= 0)
			{
				return;
			}
			
			_territoryCenter = Vector2.zero;
			
			foreach (Tile tile in _territory)
			{
				_territoryCenter += new Vector2(tile.x, tile.z);
			}

			_territoryCenter /= _territory.Count;
		}

		/// <summary>
		/// Registers the other group's tiles with this group and adds its individuals. It does not
		/// unregister those tiles from the other group or empty the other group's set.
		/// </summary>
		public void Absorb(AnimalGroup other)
		{
			bool isIdeal = GetCurrentHappinessState() == AnimalNeed.State.Ideal;
			foreach (Tile tile in other._territory)
			{
				tile.AddAnimalGroupInRange(this);
				if (isIdeal)
				{
					TrySetTileIdealVisuals(tile);
				}
			}
			
			_territory.AddRange(other._territory.ToArray());
			RecalculateTerritoryCenter();
			
			individualCount += other.individualCount;
		}

		/// <summary>
		/// Highlights only tiles that are safe for animals and whose type matters to this group's
		/// needs. It never turns a highlight off.
		/// </summary>
		private void TrySetTileIdealVisuals(Tile tile)
		{
			if (tile == null)
			{
				return;
			}
			
			if (tile.IsUnsafeForAnimals)
			{
				// Zero chance of these animals being there
				return;
			}

			if (!Data.IsTerritoryTypeForNeed(tile.type))
			{
				// This animal type doesn't care about this type
				return;
			}
			
			// Set green highlight
			tile.SetIdeal(true);
		}

		/// <summary>
		/// The difficulty percentage becomes a factor, e.g. 150 gives 1.5. With
		/// territoryBoostForNeedMultiplier 0.5, the lerp yields 1.25, so a base of 20 tiles becomes
		/// ceil(25) = 25. At 100 or below the base is returned unchanged.
		/// </summary>
		public static int GetTerritoryMaxTilesBase(int baseMaxTiles)
		{
			// Increase territory limits for harder difficulties, but the more the need difficulty is increased, the more
			//  we increase the territory limit, which should help alleviate some of the "herding" we get at the harder
			//  difficulty levels
			
			// The range is (1.0, animalNeedsMultiplier)
			float needsMultiplier = CampaignStateManager.Instance.PlayerProfileState.difficultyState.animalNeedsMultiplier / 100.0f;
			if (needsMultiplier > 1.0f)
			{
				float multiplier = Mathf.Lerp(1.0f, needsMultiplier, AnimalController.Instance.territoryBoostForNeedMultiplier);
				return Mathf.CeilToInt(baseMaxTiles * multiplier);
			}
			else
			{
				return baseMaxTiles;
			}
		}
		
		public int GetTerritoryMaxTilesBase()
		{
			return GetTerritoryMaxTilesBase(Data.territory.MaxTiles);
		}

		/// <summary>
		/// Scales the base limit by happiness state, e.g. a base of 25 with a poor factor of 0.4
		/// gives ceil(10) = 10. Any other state throws.
		/// </summary>
		public int GetTerritoryMaxTilesWithModifiers()
		{
			// Based on territory min and max values, return this animal group's max territory allowed
			int maxTiles = GetTerritoryMaxTilesBase();

			AnimalNeed.State state = GetCurrentHappinessState();
			switch (state)
			{
				case AnimalNeed.State.Poor:
					return Mathf.CeilToInt(maxTiles * AnimalController.Instance.territoryMaxLimitFactorPoor);

				case AnimalNeed.State.Adequate:
					return Mathf.CeilToInt(maxTiles * AnimalController.Instance.territoryMaxLimitFactorAdequate);
				
				case AnimalNeed.State.Ideal:
					return maxTiles;

				default:
					throw new Exception($"Unsupported state {state}");
			}
		}

		/// <summary>
		/// Returns true when a migration was evaluated, whether it started or was rejected by the
		/// prediction. It returns false when it was gated out, found no start tile, or only
		/// continued or stopped an active migration.
		/// </summary>
		public bool RunTerritoryMigration()
		{
			// With an active target, each call either stops the migration and restarts the
			// cooldown, or drops rear tiles and records the center for the next movement check.
			if (_migrationTarget != null)
			{
				if (ShouldTerritoryMigrationStop())
				{
					_migrationTarget = null;
					_nextMigrationTime = Time.time + Data.territory.migrationMinTimeBetweenMoves;
					_migrationDroppedTiles.Clear();
					_debugMigrationForce = false;
					return false;
				}
				RunTerritoryMigrationDrop();
				_migrationPrevTerritoryCenter = TerritoryCenter;
				return false;
			}
			
			if (!_debugMigrationForce)
			{
				// Only the initial float.MinValue makes this negative, so the first call just
				// starts the cooldown.
				if (_nextMigrationTime < 0)
				{
					// On first run, don't do migration
					_nextMigrationTime = Time.time + Data.territory.migrationMinTimeBetweenMoves;
				}

				if (Time.time < _nextMigrationTime)
				{
					return false;
				}
			}
			
			AnimalNeed.State state = GetCurrentHappinessState();
			if (!_debugMigrationForce)
			{
				if (state == AnimalNeed.State.Ideal)
				{
					// Already ideal, don't move
					return false;
				}
				
				// Waits until the eased happiness has reached its target before judging whether to
				// move.
				if (Math.Abs(currentHappiness - _targetHappiness) > Mathf.Epsilon)
				{
					// Wait for animal group to settle
					return false;
				}
				
				// Allow expansion to run
				if (TerritoryCount < GetTerritoryMaxTilesWithModifiers())
				{
					// Wait till we're out of space
					return false;
				}
			}

			// Territory is full, start a migration!
			
			// First, find a random territory point that has at least 1 space free to expand into
			Tile start = null;
			// Tries up to 10 random tiles. A start needs an expandable-from type and at least one
			// 4-neighbour outside the territory; if all 10 tries fail, no migration happens.
			for (int tries = 0; tries < 10; tries++)
			{
				// Get a random territory point that is allowed to expand from
				Tile candidate = GetRandomTerritoryPoint();
				if (!Data.territory.IsExpandableFrom(candidate.type))
				{
					continue;
				}

				bool foundSpace = false;
				foreach (Tile neighbour in candidate.Get4Neighbours())
				{
					if (!TerritoryContains(neighbour))
					{
						start = candidate;
						foundSpace = true;
						break;
					}
				}

				if (foundSpace)
				{
					break;
				}
			}

			if (start == null)
			{
				// Failed to find space for it, give up
				return false;
			}
			
			// Walk away from the start
			Tile target = start;
			// Walks up to migrationDistance steps from the start, choosing among neighbours that
			// pass the same terrain, height, sonic pulse and same-type-group filters as expansion.
			for (int i = 0; i < Data.territory.migrationDistance; i++)
			{
				float currentDist = (new Vector2(target.x, target.z) - TerritoryCenter).magnitude;
				List<Tile> nextChoices = new List<Tile>();
				List<float> nextWeights = new List<float>();
				
				foreach (Tile neighbour in target.Get4Neighbours())
				{
					// Get a valid spot to move into
					if (neighbour.IsUnsafeForAnimals)
					{
						continue;
					}
					
					if (!Data.territory.CanExpandWithHeightChange(target, neighbour))
					{
						continue;
					}
					
					if (neighbour.HeightForAnimals < Data.territory.ExpandHeightBottom || neighbour.HeightForAnimals > Data.territory.ExpandHeightTop)
					{
						continue;
					}
					
					if (!Data.territory.IsExpandableFromTo(target.type, neighbour.type))
					{
						continue;
					}
					
					if (!Data.territory.IsExpandableFrom(neighbour.type))
					{
						continue;
					}
					
					if (neighbour.HasAnimalGroupsOfTypeInRange(type, this))
					{
						continue;
					}
					
					if (AnimalState.IsTileSonicPulsed(neighbour))
					{
						continue;
					}
					
					// Candidate for movement, calc score
					// Farther from the center, the better it is
					float neighbourDist = 1f + (new Vector2(neighbour.x, neighbour.z) - TerritoryCenter).magnitude - currentDist;
					float neighbourWeight = 1.0f + 2.5f * neighbourDist;
					
					// Avoiding our own tiles for a bit, so we stick to a direction instead of moving randomly
					if (TerritoryContains(neighbour))
					{
						neighbourWeight -= 0.5f;
					}

					if (neighbourWeight <= 0f)
					{
						continue;
					}
					
					nextChoices.Add(neighbour);
					nextWeights.Add(neighbourWeight);
				}

				if (nextChoices.Count <= 0)
				{
					// Early bail out, no more moves available
					break;
				}
				// The chosen tile becomes the origin of the next step.
				target = RandomUtils.Choose(nextChoices, nextWeights);
			}

			// Size of the predicted territory at the target, e.g. a base of 25, an adequate factor
			// of 0.6 and a check factor of 2 give ceil(30) = 30 tiles for the flood fill.
			int maxExpansion = Mathf.CeilToInt(GetTerritoryMaxTilesBase() * AnimalController.Instance.territoryMaxLimitFactorAdequate * Data.territory.migrationCheckTerritoryFactor);
			HashSet<Tile> fullTerritory = Data.DoFloodFill(target, maxExpansion, this);
			float predictedValue = Data.CalculateNeedsAndHappiness(fullTerritory, null, out AnimalNeed.State predictedState, false);
			// Rejects the move only when the predicted state is no better and the gain is below
			// the minimum. The cooldown is not restarted on rejection, so the next call evaluates
			// again.
			if (!_debugMigrationForce && predictedState <= state && (predictedValue - currentHappiness) < Data.territory.migrationMinHappinessImprovement)
			{
				// Not going to be happier, so don't move...
				return true;
			}
			
			Debug.Log($"Migrating animal group {type} towards ({target.x}, {target.z}) with predicted happiness={predictedValue}({predictedState})...");

			_migrationTarget = target;
			_migrationPrevTerritoryCenter = TerritoryCenter;
			// Hard limit of 60 seconds for the migration.
			_migrationTimeout = Time.time + 60f;
			_nextMigrationTime = Time.time + Data.territory.migrationMinTimeBetweenMoves;
			_migrationDroppedTiles.Clear();
			// Drops the first rear tiles immediately, so the territory begins shifting this run.
			RunTerritoryMigrationDrop();
			return true;
		}

		/// <summary>
		/// Checks, in order: repeated failure to expand, an ideal target happiness (unless forced),
		/// the timeout, no center movement since the last drop, and drifting away from the target
		/// when near it.
		/// </summary>
		private bool ShouldTerritoryMigrationStop()
		{
			if (_runsWithNoExpansion >= NonExpansionRunCancelLimit)
			{
				return true;
			}
			
			if (!_debugMigrationForce)
			{
				AnimalNeed.State targetState = GetTargetHappinessState();
            
				// Target was met! Stop regardless
				if (targetState == AnimalNeed.State.Ideal)
				{
					return true;
				}
			}

			if (_migrationTimeout <= Time.time)
			{
				return true;
			}
			
			// The previous center is recorded after each drop, so this measures movement caused by
			// the expansion that ran in between.
			Vector2 dropSizeCenter = TerritoryCenter - _migrationPrevTerritoryCenter;
			if (dropSizeCenter.sqrMagnitude <= Mathf.Epsilon)
			{
				// Failed to move for some reason, cancel
				return true;
			}

			Vector2 targetPos = new Vector2(_migrationTarget.x, _migrationTarget.z);
			float distSqrToTarget = (targetPos - TerritoryCenter).sqrMagnitude;
			// Within 5 tiles of the target, stops if the previous center was closer to it. For
			// example, with the target at (10,0), the previous center at (8,0) and the current one
			// at (7,0), 4 < 9, so the migration stops.
			if (distSqrToTarget < 5f * 5f)
			{
				Vector2 dropTargetCenter = targetPos - _migrationPrevTerritoryCenter;
				if (dropTargetCenter.sqrMagnitude < distSqrToTarget)
				{
					// Moved away from target significantly, cancel
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Ranks tiles by Manhattan distance to the target, farthest first, and removes up to
		/// migrationTilesToDrop of them. Tiles skipped as already dropped still use up a slot, so
		/// fewer tiles may be removed.
		/// </summary>
		private void RunTerritoryMigrationDrop()
		{
			// First, sort by furthest tiles from target
			List<KeyValuePair<Tile, float>> candidateTiles = new List<KeyValuePair<Tile, float>>();
			foreach (Tile tile in _territory)
			{
				int dist = Mathf.Abs(tile.x - _migrationTarget.x) + Mathf.Abs(tile.z - _migrationTarget.z);
				candidateTiles.Add(new KeyValuePair<Tile, float>(tile, (float)dist));
			}
			candidateTiles.Sort((a, b) => b.Value.CompareTo(a.Value));
			
			// Then, drop some of the ones in the back
			bool didRemove = false;
			for (int i = 0; i < Data.territory.migrationTilesToDrop && i < candidateTiles.Count; i++)
			{
				Tile candidate = candidateTiles[i].Key;
				if (_migrationDroppedTiles.Contains(candidate))
				{
					// Don't drop exact same ones multiple times
					continue;
				}
				
				RemoveTerritory(candidate);
				_migrationDroppedTiles.Add(candidate);
				didRemove = true;
			}
			
			if (didRemove)
			{
				// Territory was updated
				MarkTerritoryDirty(true);
			}
		}

		/// <summary>
		/// Collects unowned 4-neighbours that pass terrain, height, sonic pulse and same-type-group
		/// filters, scores them by projected need changes, and adds the best ones. potentialMerges
		/// stays null unless a blocking same-type group sits on an expand-through tile and fits the
		/// merge limit.
		/// </summary>
		public void RunTerritoryExpansion(out HashSet<AnimalGroup> potentialMerges)
		{
			potentialMerges = null;
			
			// So that the calc works correctly
			if (_currentNeedValues == null)
			{
				UpdateNeedsAndHappiness();
			}
			
			// First, check the max available territory
			int maxTerritory = GetTerritoryMaxTilesWithModifiers();
			// Counts as a run without expansion, which can end an active migration.
			if (TerritoryCount >= maxTerritory)
			{
				_runsWithNoExpansion += 1;
				if (_debugReasonsForNonExpansion)
				{
					_debugReasonsForNonExpansionReasons.Add("At max territory");
					PrintDebugReasonsForNonExpansion();
				}
				
				// Territory is already full
				return;
			}
			
			List<Tile> candidates = new List<Tile>();
			foreach (Tile territory in _territory)
			{
				if (!Data.territory.IsExpandableFrom(territory.type))
				{
					continue;
				}
				
				foreach (Tile neighbour in territory.Get4Neighbours())
				{
					if (TerritoryContains(neighbour))
					{
						// We already carry this animal
						continue;
					}
					
					// List.Contains is linear, which keeps each neighbour from being scored twice.
					if (candidates.Contains(neighbour))
					{
						// Already considered for expansion
						continue;
					}
					
					if (neighbour.IsUnsafeForAnimals)
					{
						if (_debugReasonsForNonExpansion)
						{
							_debugReasonsForNonExpansionReasons.Add("Tile unsafe for animals");
						}
						continue;
					}
					
					if (!Data.territory.CanExpandWithHeightChange(territory, neighbour))
					{
						if (_debugReasonsForNonExpansion)
						{
							_debugReasonsForNonExpansionReasons.Add("Tile on different height");
						}
						continue;
					}

					if (neighbour.HeightForAnimals < Data.territory.ExpandHeightBottom ||
					    neighbour.HeightForAnimals > Data.territory.ExpandHeightTop)
					{
						// They're an aquatic animal & tile is dry etc
						if (_debugReasonsForNonExpansion)
						{
							_debugReasonsForNonExpansionReasons.Add("Tile on outside height range");
						}
						continue;
					}
					
					if (AnimalState.IsTileSonicPulsed(neighbour))
					{
						if (_debugReasonsForNonExpansion)
						{
							_debugReasonsForNonExpansionReasons.Add("Tile is sonic pulsed");
						}
						continue;
					}

					if (!Data.territory.IsExpandableFromTo(territory.type, neighbour.type))
					{
						if (_debugReasonsForNonExpansion)
						{
							_debugReasonsForNonExpansionReasons.Add("Tile is not allowed for territory rules");
						}
						continue;
					}

					// Any group of the same type covering the tile blocks it. Only the first such
					// group is considered for a merge, because the loop breaks.
					bool isAtAnimalGroup = false;
					foreach (AnimalGroup group in neighbour.GetAnimalGroupsInRange())
					{
						if (group.type == type)
						{
							isAtAnimalGroup = true;
							if (Data.territory.IsExpandThrough(neighbour.type) && IsMergePossibleWith(group))
							{
								if (potentialMerges == null)
								{
									potentialMerges = new HashSet<AnimalGroup>();
								}
								potentialMerges.Add(group);
							}
							
							break;
						}
					}
					if (isAtAnimalGroup)
					{
						if (_debugReasonsForNonExpansion)
						{
							_debugReasonsForNonExpansionReasons.Add("Tile is in another group of same type");
						}
						continue;
					}
					
					candidates.Add(neighbour);
				}
			}
			
			if (candidates.Count <= 0)
			{
				_runsWithNoExpansion += 1;
				if (_debugReasonsForNonExpansion)
				{
					PrintDebugReasonsForNonExpansion();
				}
				return;
			}
			
			// So its less objective for ties
			candidates.Shuffle();
			
			// Evaluate the candidate tile changes (n^k)
			List<KeyValuePair<Tile, float>> candidateScores = new List<KeyValuePair<Tile, float>>();
			foreach (Tile candidate in candidates)
			{
				int validChanges = 0;
				int invalidChanges = 0;
				int eqValidChanges = 0;
				int eqInvalidChanges = 0;
				bool turnedInvalid = false;
				bool hasAnyDesirableConversion = false;
				float tileTypeMatchAdvantage = 0f;
				
				// Prefer wildlife bridges
				if (candidate.type == Type.WildlifeBridge || candidate.type == Type.WildlifeBridgeRamp)
				{
					hasAnyDesirableConversion = true;
					tileTypeMatchAdvantage += 1f;
				}
				
				foreach (AnimalNeed need in Data.needs)
				{
					// Needs with a zero projection multiplier take no part in expansion scoring.
					if (Mathf.Abs(need.expansionProjectionMultiplier) <= Mathf.Epsilon)
					{
						continue;
					}
					if (!_currentNeedValues.TryGetValue(need, out float currentValue))
					{
						continue;
					}
					
					// Projects the need's value if the candidate is added, with no tile removed
					// and no type change.
					float newValue = need.GetProjectedValueWithTerritoryChange(Data, currentValue, candidate, null, Type.None);
					bool isTurn = need.IsValueOutsideThresholdRange(newValue);
					// An unchanged value skips the need entirely, so it cannot mark the candidate
					// as turning invalid.
					if (newValue == currentValue)
					{
						continue;
					}
					
					AnimalNeed.State currentState = need.GetStateForValueWithGranularity(currentValue, out float currentGranularFactor);
					AnimalNeed.State newState = need.GetStateForValueWithGranularity(newValue, out float newGranularFactor);
					// A state change counts fully: up adds a valid change, down adds an invalid
					// one. Within the same state, only the granular factor moves, and that is
					// weighted 0.1 below.
					if (currentState != newState)
					{
						if (newState > currentState)
						{
							validChanges += 1;
							hasAnyDesirableConversion = true;
						}
						else
						{
							invalidChanges += 1;
						}
					}
					else if (Mathf.Abs(currentGranularFactor - newGranularFactor) > Mathf.Epsilon)
					{
						if (newGranularFactor > currentGranularFactor)
						{
							eqValidChanges += 1;
							// A finer gain counts as desirable only for a non-ideal state that
							// stays inside the threshold range.
							if (!isTurn && currentState < AnimalNeed.State.Ideal)
							{
								hasAnyDesirableConversion = true;
							}
						}
						else
						{
							eqInvalidChanges += 1;
						}
					}
					else if (need.hasTileRequirements && need.IsTileHeightMatch(candidate) && need.IsTileTypeMatch(candidate.type))
					{
						// This will help the treatment of the edges
						tileTypeMatchAdvantage += 0.01f;
					}
					
					if (isTurn)
					{
						// We crossed out of range
						turnedInvalid = true;
					}
				}

				// A candidate that pushes a need out of range without any desirable gain is
				// penalised by 5 if it is expandable-from, otherwise dropped.
				if (turnedInvalid && !hasAnyDesirableConversion)
				{
					// Expansion makes us move out of the range/dilute our strenght
					// ...unless we convert into something more territory positive
					if (Data.territory.IsExpandableFrom(candidate.type))
					{
						// Still expandable from, but penalized
						tileTypeMatchAdvantage -= 5f;
					}
					else
					{
						if (_debugReasonsForNonExpansion)
						{
							_debugReasonsForNonExpansionReasons.Add("Tile is outside range and not desirable");
						}
						continue;
					}
				}
				
				// Prefer tiles next to our own territory
				int occAnimals = 0;
				foreach (Tile neighbour in candidate.Get4Neighbours())
				{
					IEnumerable<AnimalGroup> animalGroups = neighbour.GetAnimalGroupsInRange();
					foreach (AnimalGroup animalGroup in animalGroups)
					{
						if (animalGroup == this)
						{
							occAnimals += 1;
							break;
						}
					}
				}
				
				// Always prefer if at migration target
				float migrationTargetDesirability = 0f;
				// A Manhattan distance d below 100 to the target adds 10*(1 - d/100), e.g. d = 20
				// gives 8. This outweighs most other terms.
				if (_migrationTarget != null)
				{
					int distToTarget = Mathf.Abs(candidate.x - _migrationTarget.x) + Mathf.Abs(candidate.z - _migrationTarget.z);
					float desiredDist = 100f;
					if (distToTarget < desiredDist)
					{
						migrationTargetDesirability = 10f * (1f - ((float) distToTarget / desiredDist));
					}
				}

				// Example: 1 valid change, 2 finer gains, 3 owned neighbours and no other bonus
				// give 1 + 0.2 + 0.3 = 1.5.
				float weight = (validChanges - invalidChanges)
				               + 0.1f * eqValidChanges
				               - 0.1f * eqInvalidChanges
				               + (0.1f * occAnimals)
				               + tileTypeMatchAdvantage
				               + migrationTargetDesirability;
				candidateScores.Add(new KeyValuePair<Tile, float>(candidate, weight));
			}

			// Sort by highest weight
			candidateScores.Sort((a, b) => b.Value.CompareTo(a.Value));
			
			// The list is empty when every candidate was dropped by the range rule above.
			if (candidateScores.Count <= 0)
			{
				_runsWithNoExpansion += 1;
				if (_debugReasonsForNonExpansion)
				{
					PrintDebugReasonsForNonExpansion();
				}
				return;
			}
			
			// Apply territory change
			int toExpand = Data.territory.MaxExpansionPerRun;
			foreach (KeyValuePair<Tile, float> candidateScore in candidateScores)
			{
				AddTerritory(candidateScore.Key);
				toExpand -= 1;
				if (toExpand <= 0)
				{
					break;
				}
				if (TerritoryCount >= maxTerritory)
				{
					break;
				}
			}
			MarkUiDirty(true);
			// Any growth resets the failure counter, even a single tile.
			_runsWithNoExpansion = 0;

			if (_debugReasonsForNonExpansion)
			{
				PrintDebugReasonsForNonExpansion();
			}
		}

		public bool IsMergePossibleWith(AnimalGroup other)
		{
			return IsMergePossible(this, other);
		}
		
		/// <summary>
		/// Requires equal types and a combined tile count within a's base limit, not the
		/// state-modified one. For example, 12 + 10 = 22 fits a limit of 25.
		/// </summary>
		public static bool IsMergePossible(AnimalGroup a, AnimalGroup b)
		{
			if (a.type != b.type)
			{
				return false;
			}
			
			int expectedTerritory = a.TerritoryCount + b.TerritoryCount;
			// No "buff" for being merged, since its meaningless (unless maxTiles are reached)
			if (expectedTerritory > a.GetTerritoryMaxTilesBase())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Collects tiles first and removes them afterwards, because removing during the foreach
		/// would invalidate the set's enumerator.
		/// </summary>
		public void RunTerritoryShrinking()
		{
			List<Tile> toRemove = new List<Tile>();
			foreach (Tile tile in _territory)
			{
				Vector2Int vector2Int = new Vector2Int(tile.x, tile.z);
				if (AnimalState.IsTileSonicPulsed(vector2Int))
				{
					toRemove.Add(tile);
				}
				else if (tile.IsUnsafeForAnimals || !Data.territory.IsAllowedType(tile.type))
				{
					// This tile is no longer eligible for animals...
					toRemove.Add(tile);
				}
			}
            
			if (toRemove.Count > 0)
			{
				foreach (Tile tile in toRemove)
				{
					RemoveTerritory(tile);
				}
				// Removal can disconnect the territory, so the split check is scheduled.
				MarkTerritoryDirty(true);
			}
		}

		/// <summary>
		/// Splits first, so the ideal highlights are applied to the territory that remains.
		/// </summary>
		public void UpdateTerritoryIfDirty()
		{
			if (IsTerritoryDirty)
			{
				RunTerritorySplitIfDisconnected();
				if (GetCurrentHappinessState() == AnimalNeed.State.Ideal)
				{
					foreach (Tile tile in _territory)
					{
						TrySetTileIdealVisuals(tile);
					}
				}
				MarkTerritoryDirty(false);
			}
		}
		
		/// <summary>
		/// Finds connected components among tiles that can be expanded from. Tiles that are
		/// expand-onto only are set aside, because they never link components themselves.
		/// </summary>
		private void RunTerritorySplitIfDisconnected()
		{
			List<Tile> territoryToProcess = new List<Tile>(_territory);
			List<List<Tile>> sets = new List<List<Tile>>();
			List<Tile> outsideExpansions = new List<Tile>();

			while (territoryToProcess.Count > 0)
			{
				Tile current = territoryToProcess[0];
				territoryToProcess.RemoveAt(0);
				
				if (Data.territory.IsExpandOnto(current.type) && !Data.territory.IsExpandableFrom(current.type))
				{
					// We'll only assign these if 1 territory is still present
					outsideExpansions.Add(current);
				}
				else
				{
					List<Tile> set = new List<Tile>();

					void SpreadTerritorySet(Tile newTile)
					{
						if (Data.territory.IsExpandOnto(newTile.type) && !Data.territory.IsExpandableFrom(newTile.type))
						{
							// This tile is only here to mark expansion attempts, no need to consider it for groups
							return;
						}
						
						// Taking the tile out of the pending list before recursing stops it from
						// being visited twice.
						territoryToProcess.Remove(newTile);
						set.Add(newTile);

						foreach (Tile neighbour in newTile.Get4Neighbours())
						{
							// A neighbour joins the component only if it is still pending and the
							// step between the two tile types is allowed.
							if (territoryToProcess.Contains(neighbour) && Data.territory.IsExpandableFromTo(newTile.type, neighbour.type))
							{
								SpreadTerritorySet(neighbour);
							}
						}
					}

					SpreadTerritorySet(current);
						
					sets.Add(set);
				}
			}

			// With one component, set-aside tiles that don't touch it are removed from the
			// territory.
			if (sets.Count == 1)
			{
				// All tiles are connected
				
				// Run final pass to make sure we cover expanders with territory
				List<Tile> singleSet = sets[0];
				foreach (Tile tile in outsideExpansions)
				{
					bool hasNeighbourSet = false;
					foreach (Tile neighbour in tile.Get4Neighbours())
					{
						if (singleSet.Contains(neighbour))
						{
							hasNeighbourSet = true; 
							break;
						}
					}

					if (!hasNeighbourSet)
					{
						RemoveTerritory(tile);
					}
				}
				
				// We're done here
				return;
			}
			else if (sets.Count > 1)
			{
				// Keep only the largest connected set
				sets.Sort((a, b) => b.Count.CompareTo(a.Count));

				int originalTerritoryCount = 0;
				
				// Attach outside expansions to adjacent sets
				foreach (List<Tile> set in sets)
				{
					List<Tile> toRemove = new List<Tile>();
					foreach (Tile candidate in outsideExpansions)
					{
						bool hasNeighbourSet = false;
						foreach (Tile neighbour in candidate.Get4Neighbours())
						{
							if (set.Contains(neighbour))
							{
								hasNeighbourSet = true; 
								break;
							}
						}
						
						if (hasNeighbourSet)
						{
							toRemove.Add(candidate);
						}
					}

					foreach (Tile tile in toRemove)
					{
						outsideExpansions.Remove(tile);
						set.Add(tile);
					}
					originalTerritoryCount += set.Count;
				}
				
				// Sort again in case outsides changed the sizes
				sets.Sort((a, b) => b.Count.CompareTo(a.Count));

				// Redistribute individuals across the split ones
				int individualBudget = individualCount;

				// Keep the largest set in this group
				UpdateTerritory(new HashSet<Tile>(sets[0]));
				// Individuals shrink in proportion to the kept share, with at least 1. For
				// example, 10 individuals with components of 6 and 4 tiles keep round(10*6/10) =
				// 6.
				individualCount = Mathf.RoundToInt(Mathf.Max(1, (individualBudget * (float) TerritoryCount / originalTerritoryCount)));
				individualBudget -= individualCount;
				
				sets.RemoveAt(0);
			}
			else
			{
				// This animal is... cut off, deleting
				ClearTerritory();
			}
		}

		/// <summary>
		/// Only an ideally happy group converts land. It samples one random owned tile and first
		/// tries in-territory conversion rules that leave no need worse. Only if none apply does it
		/// try neighbour rules on adjacent unowned tiles. One candidate is picked and handed to
		/// MapSyncController as a tile delta.
		/// </summary>
		public void RunIdealConversion()
		{
			if (GetCurrentHappinessState() != AnimalNeed.State.Ideal)
			{
				// Not ideal, no need to attempt
				return;
			}
			
			// Pick a random ideal point... We don't bother checking all of them since the chance of taking the n*k
			//  path is quite low so long as the need is satisfied
			Tile randomIdealTile = GetRandomTerritoryPoint();
			if (randomIdealTile.IsUnsafeForAnimals)
			{
				// Disasters don't take charity
				return;
			}
			
			// Actions to perform:
			//  1. If the candidate has one of the inputTypes, is suitable and no need gets worse,
			//     convert the candidate to outputType
			//  2. Otherwise, convert a suitable neighbour outside the territory to outputType
			List<KeyValuePair<Tile, Type>> candidates = new List<KeyValuePair<Tile, Type>>();
			
			// Always consider the candidate...
			if (Data.idealConversionInTerritory != null && Data.idealConversionInTerritory.Length > 0)
			{
				foreach (AnimalTileConversionData convert in Data.idealConversionInTerritory)
				{
					// Validate that this is a relevant input
					if (!convert.inputTypes.Contains(randomIdealTile.type))
					{
						continue;
					}

					if (!convert.IsSuitableForConversion(randomIdealTile))
					{
						continue;
					}
					
					if (!IsIdealConversionInTerritoryGood(randomIdealTile, convert.outputType))
					{
						continue;
					}
					
					// Candidate is valid for conversion, record!
					candidates.Add(new KeyValuePair<Tile, Type>(randomIdealTile, convert.outputType));
				}
			}

			// Neighbour conversions are tried only when the sampled tile itself had no valid
			// conversion.
			if (candidates.Count <= 0 && Data.idealConversionInNeighbours != null && Data.idealConversionInNeighbours.Length > 0)
			{
				foreach (Tile neighbourTile in randomIdealTile.Get4Neighbours())
				{
					if (TerritoryContains(neighbourTile))
					{
						// We already own this tile, no need
						continue;
					}
					
					// We only care about spreading in some cases
					foreach (AnimalTileConversionData convert in Data.idealConversionInNeighbours)
					{
						if (!convert.inputTypes.Contains(neighbourTile.type))
						{
							continue;
						}
						
						if (!convert.IsSuitableForConversion(neighbourTile))
						{
							continue;
						}
									
						// Candidate is valid for conversion, record!
						candidates.Add(new KeyValuePair<Tile, Type>(neighbourTile, convert.outputType));
					}
				}
			}

			if (candidates.Count > 0)
			{
				KeyValuePair<Tile, Type> chosen = RandomUtils.Choose(candidates);
				Model.Commands.Delta delta = new Model.Commands.Delta(
					chosen.Key, 
					chosen.Value,
					null,
					null,
					-99,
					null,
					null,
					true,
					-98,
					-1,
					-1,
					-1,
					false,
					true);
				MapSyncController.Instance.AddToTileDeltas(delta, 0, null);
			}
		}

		/// <summary>
		/// Projects each need's value for converting tile to newType and rejects the conversion if
		/// any need's state would drop. Needs without a stored value or with no projected change
		/// are ignored.
		/// </summary>
		private bool IsIdealConversionInTerritoryGood(Tile tile, Type newType)
		{
			// We can either increase ideal states or keep ideal states when performing the conversion
			// We cannot reduce ideal/good states, as they can contribute to more territory

			foreach (AnimalNeed need in Data.needs)
			{
				if (!_currentNeedValues.TryGetValue(need, out float time))
				{
					continue;
				}
				
				// Predict next value
				float nextVal = need.GetProjectedValueWithTerritoryChange(Data, time, tile, tile, newType);
				if (nextVal == time)
				{
					// No changes
					continue;
				}

				AnimalNeed.State timeState = need.GetStateForValueWithGranularity(time, out float _);
				AnimalNeed.State nextValState = need.GetStateForValueWithGranularity(nextVal, out float _);
				if (nextValState < timeState)
				{
					// This would cause an ideal-state break if we had all ideal states already
					return false;
				}
			}
			
			// Satisfies all, this tile needs to be converted...
			return true;
		}
		
		/// <summary>
		/// A lazy update here also eases happiness and may start or cancel the despawn countdown.
		/// Needs without a stored value read as 0.
		/// </summary>
		public float GetCurrentNeedValue(AnimalNeed need)
		{
			if (_currentNeedValues == null)
			{
				UpdateNeedsAndHappiness();
			}
			return _currentNeedValues.GetDefault(need, 0f);
		}

		public AnimalNeed.State GetCurrentNeedState(AnimalNeed need)
		{
			float value = GetCurrentNeedValue(need);
			return need.GetStateForValue(value);
		}

		public float GetCurrentHappiness()
		{
			return currentHappiness;
		}
		
		public float GetTargetHappiness()
		{
			return _targetHappiness;
		}

		/// <summary>
		/// Sets both values directly, bypassing easing. The next UpdateNeedsAndHappiness recomputes
		/// the target from the territory.
		/// </summary>
		public void SetHappiness(float current, float target)
		{
			currentHappiness = current;
			_targetHappiness = target;
		}

		public AnimalNeed.State GetCurrentHappinessState()
		{
			return Data.happiness.GetStateForValue(GetCurrentHappiness());
		}
		
		public AnimalNeed.State GetTargetHappinessState()
		{
			return Data.happiness.GetStateForValue(GetTargetHappiness());
		}
		
		/// <summary>
		/// Computes needs first, then sets individuals from the territory size. aliveTime grows by
		/// the controller's configured run interval, not by measured elapsed time.
		/// </summary>
		public void UpdateRun()
		{
			UpdateNeedsAndHappiness();
			
			UpdateIndividuals();
			
			aliveTime += AnimalController.Instance.TimeBetweenRuns;
		}

		/// <summary>
		/// Computes the target from the territory and moves current happiness toward it at a capped
		/// speed.
		/// </summary>
		private void UpdateNeedsAndHappiness()
		{
			if (_currentNeedValues == null)
			{
				_currentNeedValues = new Dictionary<AnimalNeed, float>();
				// The first call sets the last-update time to now, so maxChange is 0 and happiness
				// does not move on that call.
				_currentHappinessLastUpdate = Time.time;
			}
			AnimalNeed.State oldState = GetCurrentHappinessState();
			_targetHappiness = Data.CalculateNeedsAndHappiness(_territory, _currentNeedValues, out AnimalNeed.State newState, false);
			AnimalNeed.State groupHappinessState;
			if (Math.Abs(currentHappiness - _targetHappiness) > Mathf.Epsilon)
			{
				// Example: speed 0.1 per second and 2 seconds elapsed give maxChange 0.2, so 0.3
				// moves toward 0.8 and becomes 0.5. A gap within maxChange snaps straight to the
				// target.
				float maxChange = Data.happinessUpdateSpeed * (Time.time - _currentHappinessLastUpdate);
				if (Mathf.Abs(_targetHappiness - currentHappiness) <= maxChange)
				{
					currentHappiness = _targetHappiness;
				}
				else
				{
					currentHappiness += Mathf.Sign(_targetHappiness - currentHappiness) * maxChange;
				}
			}
			_currentHappinessLastUpdate = Time.time;
			groupHappinessState = GetCurrentHappinessState();
			
			// The countdown starts only when both the computed and the eased states are poor, and
			// a running countdown is not extended. Any other combination cancels it.
			if (newState == AnimalNeed.State.Poor && groupHappinessState == AnimalNeed.State.Poor)
			{
				if (_despawnAtTime >= float.MaxValue)
				{
					// Start the clock for how long I can be in bad state
					_despawnAtTime = Time.time + Data.despawnTime;
				}
			}
			else
			{
				// Unset this
				_despawnAtTime = float.MaxValue;
			}
			
			// So that we don't spawn extra sounds from reloads etc
			if (groupHappinessState != oldState && AnimalState.ContainsGroup(this))
			{
				UpdateHappinessListeners(groupHappinessState);

				if (groupHappinessState == AnimalNeed.State.Ideal)
				{
					CampaignStateManager.Instance.PlayerProfileState.metaProgressState.MarkAnimalIdealHappy(type);
					External.AchievementsHandler.Instance.EvaluateAnimalGroupIdealHappyCondition(this);
				}
			}

			// Marked on every update, whether or not anything visible changed.
			MarkUiDirty(true);
		}

		/// <summary>
		/// Interpolates linearly, e.g. min 2, max 10 and 15 of 25 tiles give 2 + 8*0.6 = 6.8,
		/// rounded to 7.
		/// </summary>
		private void UpdateIndividuals()
		{
			// Interpolate with territory usage
			float normalizedTerritory = (float) TerritoryCount / GetTerritoryMaxTilesBase();
			individualCount = Mathf.RoundToInt(Data.individualCountMin + (Data.individualCountMax - Data.individualCountMin) * normalizedTerritory);
		}
		
		public void MarkUiDirty(bool isDirty)
		{
			_isUiDirty = isDirty;
		}
		
		public void MarkTerritoryDirty(bool isDirty)
		{
			_isTerritoryDirty = isDirty;
		}
		
		public void MarkRelocationDirty(bool isDirty)
		{
			_isRelocationDirty = isDirty;
		}

		/// <summary>
		/// Only reaching ideal has an effect here: it highlights eligible tiles. Other states
		/// change nothing.
		/// </summary>
		private void UpdateHappinessListeners(AnimalNeed.State state)
		{
			bool isIdeal = state == AnimalNeed.State.Ideal;
			foreach (Tile tile in _territory)
			{
				if (isIdeal)
				{
					TrySetTileIdealVisuals(tile);
				}
			}
		}
		
		/// <summary>
		/// Moves the group to one tile. It cancels migration, resets happiness to the
		/// adequate/ideal midpoint, and runs an update so needs and individuals match the new spot.
		/// </summary>
		public void Relocate(Tile newStartTile)
		{
			Debug.Log($"AnimalGroup of {type} relocating to {newStartTile}");
			_migrationTarget = null;
			_migrationDroppedTiles.Clear();
			ClearTerritory();
			AddTerritory(newStartTile);
			currentHappiness = (Data.happiness.adequate + Data.happiness.ideal) / 2.0f;
			UpdateRun();
			MarkRelocationDirty(true);
		}
		
		/// <summary>
		/// One labelled row of group info for display, optionally flagged as a warning.
		/// </summary>
		public struct InfoPair
		{
			public string Label;
			public string Description;
			public bool ShowWarning;
		}

		/// <summary>
		/// The territory row shows the modified limit when it is below the base. It warns when the
		/// count has reached that limit but is still under the base, e.g. "10/25 (limit: 10)".
		/// </summary>
		public List<InfoPair> GetInfoPairs()
		{
			// Use the calculated limits so that the game indicates modifiers
			List<InfoPair> infoPairs = new List<InfoPair>();
			int territoryMax = GetTerritoryMaxTilesBase();
			int territoryMaxWithModifiers = GetTerritoryMaxTilesWithModifiers();
			if (territoryMaxWithModifiers < territoryMax)
			{
				infoPairs.Add(new InfoPair
				{
					Label = StringsController.Instance.GetStringOrDefault("Ui.Animals.Info.Territory"),
					Description = $"{_territory.Count}/{territoryMax} (limit: {territoryMaxWithModifiers})",
					ShowWarning = _territory.Count >= territoryMaxWithModifiers && _territory.Count < territoryMax
				});
			}
			else
			{
				infoPairs.Add(new InfoPair
				{
					Label = StringsController.Instance.GetStringOrDefault("Ui.Animals.Info.Territory"),
					Description = $"{_territory.Count}/{territoryMax}",
					ShowWarning = false
				});
			}
			
			// And also despawn time?
			if (WantsToDespawnSoon)
			{
				if (!CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableZenMode)
				{
					infoPairs.Add(new InfoPair
					{
						Label = StringsController.Instance.GetStringOrDefault("Ui.Animals.Info.Despawn"),
						Description = string.Format(StringsController.Instance.GetStringOrDefault("Ui.Animals.Info.DespawnUnit"), (Mathf.Round(DespawnInSeconds * 10f) / 10f)),
						ShowWarning = true
					});	
				}
				else
				{
					infoPairs.Add(new InfoPair
					{
						Label = StringsController.Instance.GetStringOrDefault("Ui.Animals.Info.Relocate"),
						Description = string.Format(StringsController.Instance.GetStringOrDefault("Ui.Animals.Info.DespawnUnit"), (Mathf.Round(DespawnInSeconds * 10f) / 10f)),
						ShowWarning = true
					});
				}
			}

			return infoPairs;
		}

		/// <summary>
		/// Only sets the flag. Removal is left to whoever reads WantsToDespawnNow.
		/// </summary>
		public void Kill()
		{
			_iWantToDie = true;
		}

		/// <summary>
		/// Fraction of the countdown remaining: 1 at its start, 0 when due, e.g. 12 of 30 seconds
		/// gives 0.4. With no countdown it is very large.
		/// </summary>
		public float GetNormalizedDespawnTime()
		{
			return DespawnInSeconds / Data.despawnTime;
		}

		/// <summary>
		/// Arms reason logging for the next expansion run only.
		/// </summary>
		private void DebugNonExpansion()
		{
			_debugReasonsForNonExpansion = true;
		}
		
		/// <summary>
		/// Counts identical reasons, logs them most frequent first, then clears the list and
		/// disarms logging.
		/// </summary>
		private void PrintDebugReasonsForNonExpansion()
		{
			if (_debugReasonsForNonExpansionReasons.Count > 0)
			{
				Dictionary<string, int> categorized = new Dictionary<string, int>();
				foreach (string reason in _debugReasonsForNonExpansionReasons)
				{
					categorized[reason] = categorized.GetDefault(reason, 0) + 1;
				}

				List<KeyValuePair<string, int>> sorted =
					new List<KeyValuePair<string, int>>(categorized);
				sorted.Sort((a, b) => b.Value.CompareTo(a.Value));

				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, int> pair in sorted)
				{
					sb.Append($"\n({pair.Value}): {pair.Key}");
				}
				Debug.Log($"AnimalGroup of {type} not expanding reasons:{sb}\n");
			}
			else
			{
				Debug.Log($"AnimalGroup of {type} not expanding reasons: none!");
			}
			
			_debugReasonsForNonExpansionReasons.Clear();
			_debugReasonsForNonExpansion = false;
		}

		private void DebugMigrationForce()
		{
			_debugMigrationForce = true;
		}

		/// <summary>
		/// Tolerance used when testing whether a need value lies inside a threshold's adjusted
		/// range.
		/// </summary>
		private const float PartialFactorTreshold = 0.0001f;
		
		/// <summary>
		/// Logs happiness, each need's value and state, tile estimates and a tile-type breakdown.
		/// Tile estimates invert the need's evaluation curve at the value and scale it by the
		/// modified territory limit.
		/// </summary>
		public void DebugStateInfo()
		{
			int perNeedMaxTerritory = GetTerritoryMaxTilesWithModifiers();
			StringBuilder sb = new StringBuilder();
			sb.AppendLine($"Animal Group");
			sb.AppendLine($"  Type: {type}");
			sb.AppendLine($"  Name: {Name} ({NameKey})");
			sb.AppendLine($"Happiness:");
			sb.AppendLine($"  Current: value={GetCurrentHappiness():F4}, state={GetCurrentHappinessState()}");
			sb.AppendLine($"  Target: value={GetTargetHappiness():F4}, state={GetTargetHappinessState()}");
			sb.AppendLine($"Needs:");
			foreach (AnimalNeed need in Data.needs)
			{
				float value = _currentNeedValues.GetDefault(need, 0f);
				AnimalNeed.State state = need.GetStateForValueWithGranularity(value, out float granularFactor);
				sb.Append($"- {need.type}: value={value:F4}, state={state}(gf={granularFactor:F2})");
				if (need.CaresAboutTerritory())
				{
					int tiles = Mathf.RoundToInt(AnimalNeed.GetInverseOfCurve(need.evaluationCurve, value) *
					                             perNeedMaxTerritory);
					sb.Append($", tiles={tiles}");
				}
				else if (need.hasClimateRequirements && need.climateParameter != null)
				{
					// Maps the normalised value onto the display range, e.g. 0.5 with min -10 and
					// max 30 gives 10.
					float parameterValue = value * (need.climateParameter.maxDisplayValue - need.climateParameter.minDisplayValue) +
					                       need.climateParameter.minDisplayValue;
					// The lazy pattern removes each angle-bracket tag separately, keeping the text
					// between tags.
					string unit = Regex.Replace(need.climateParameter.unit, "<.*?>", string.Empty);
					sb.Append($", climate={parameterValue}{unit}");
				}

				for (int i = 0; i < need.thresholds.Length; i++)
				{
					AnimalNeed.Threshold threshold = need.thresholds[i];
					if (threshold.state == state)
					{
						float adjStart = threshold.GetAdjustedStart(need);
						float adjEnd = threshold.GetAdjustedEnd(need);
						// The last threshold is accepted without the range test, while earlier
						// ones must contain the value within the tolerance.
						if (i >= need.thresholds.Length - 1 ||
						    (adjStart - PartialFactorTreshold) <= value && value <= (adjEnd + PartialFactorTreshold))
						{
							// Final in the list catches itself, we can take best guess...
							sb.Append($", range=({adjStart:F4},{adjEnd:F4})");
							if (need.CaresAboutTerritory())
							{
								int minTiles = Mathf.RoundToInt(AnimalNeed.GetInverseOfCurve(need.evaluationCurve, adjStart) *
								                                perNeedMaxTerritory);
								int maxTiles = Mathf.RoundToInt(AnimalNeed.GetInverseOfCurve(need.evaluationCurve, adjEnd) *
								                                perNeedMaxTerritory);
								sb.Append($"(tiles={minTiles},{maxTiles})");
							}
							break;
						}
					}
				}
				sb.AppendLine();
			}
			
			sb.AppendLine($"Territory:");
			sb.AppendLine($"  Count={TerritoryCount}/{perNeedMaxTerritory}, Center={TerritoryCenter}");
			sb.AppendLine($"  Contents: (+: relevant for need)");
			// Histogram of tile types, sorted by count, each listing the need types that match
			// that tile type.
			Dictionary<Type, int> breakdown = new Dictionary<Type, int>();
			foreach (Tile tile in _territory)
			{
				breakdown[tile.type] = breakdown.GetDefault(tile.type, 0) + 1;
			}
			List<KeyValuePair<Type, int>> breakdownSorted = new List<KeyValuePair<Type, int>>(breakdown);
			breakdownSorted.Sort((a, b) => b.Value.CompareTo(a.Value));
			foreach (KeyValuePair<Type, int> pair in breakdownSorted)
			{
				sb.Append($"  - {pair.Key}: {pair.Value}");
				
				List<AnimalNeedType> applicableNeeds = new List<AnimalNeedType>();
				foreach (AnimalNeed need in Data.needs)
				{
					if (need.IsTileTypeMatch(pair.Key))
					{
						applicableNeeds.Add(need.type);
					}
				}

				if (applicableNeeds.Count > 0)
				{
					sb.Append(" (+" + string.Join(",", applicableNeeds) + ")");
				}
				sb.AppendLine();
			}
			
			Debug.Log(sb.ToString());
		}

		/// <summary>
		/// Replaces the territory with the single tile at center and recomputes the center from it.
		/// Unlike the other territory setters, it calls neither AddAnimalGroupInRange nor
		/// RemoveAnimalGroupInRange.
		/// </summary>
		public void SetTerritoryCenter(Vector2Int center)
		{
			_territoryCenter = center;
			_territory = new HashSet<Tile>{ MapController.Instance.MapState.GetTile(center)};
			RecalculateTerritoryCenter();
		}

		/// <summary>
		/// Re-reads the display name from nameKey through StringsController, overwriting groupName.
		/// </summary>
		public void UpdateAnimalGroupName()
		{
			groupName = StringsController.Instance.GetStringOrDefault(nameKey);
		}
	}
}
