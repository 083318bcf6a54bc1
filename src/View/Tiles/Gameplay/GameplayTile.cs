/*
 * The view-side component for one map square keeps the model tile's type, height, radioactivity
 * and pipe on the scene object and turns changes to them into visuals. ChangeType and ChangeHeight
 * both end in UpdateVisuals. UpdateVisuals first calls Start so the shader helper, effects and
 * Cell exist, then refreshes the shaders and CellVisuals, and then asks each corner vertex's
 * landscape tile to recalculate. Water-like types also get a WaterCubeMorpher, which is created on
 * first need and destroyed once the type no longer qualifies. Model data is read live from the
 * MapController singleton by X and Z, and neighbour lists are built once and cached.
 */
namespace View.Tiles.Gameplay
{
    using System;
    using System.Collections.Generic;
    using Framework;
    using Model;
    using Model.Buildings;
    using UnityEngine;
    using Utils;

    public class GameplayTile : MonoBehaviour
    {
        /// <summary>
        /// View-side copy of the tile type, written by SetStartingState and ChangeType;
        /// UnderlyingType reads the model instead and can differ from it.
        /// </summary>
        public Model.Type type;

        public int height;

        public int radioactivity;

        public int pipe;

        public bool hasTree;

        [SerializeField]
        private Transform tileCollider;

        /// <summary>
        /// Supplies X, Z and the corner vertices; if nothing assigned it before Start, Start builds
        /// it from the transform position.
        /// </summary>
        public Cell Cell;

        [HideInInspector]
        public Burnable burnable;

        private CellVisuals _cellVisuals;

        private TileEffects _tileEffects;

        private Tiles.TypeConfig.TileWorldShaderHelper _shaderHelper;

        /// <summary>
        /// Seconds left in the cleansed state: SetCleansedTimer sets it to 3 and Update counts it
        /// down, so it can end slightly below zero.
        /// </summary>
        private float _cleansedTimer;

        private float _revertingTimer;

        private bool _isReverting;

        private WaterCubeMorpher _waterCubeMorpher;

        /// <summary>
        /// Both neighbour caches are filled on the first call and never rebuilt, so they hold the
        /// tiles that existed at that moment.
        /// </summary>
        private List<TileNeighbourData> _fourAdjNeighbours;

        private List<TileNeighbourData> _eightAdjNeighbours;

        private object _tileWorldShaderHelper;

        public bool IsRadioactive => radioactivity > 0;

        public bool isOnFire => UnderlyingTile.isOnFire;

        public bool IsUnsafeForAnimals => isOnFire || IsRadioactive;

        public Transform TileCollider => tileCollider;

        public Model.Type UnderlyingType
        {
            get
            {
                // Outside play mode or without a map controller, Wasteland is returned as a
                // default instead of reading the model.
                if (!Application.isPlaying || !MonoSingleton<Controller.Map.MapController>.Instance)
                {
                    return Model.Type.Wasteland;
                }

                return MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(X, Z).type;
            }
        }

        /// <summary>
        /// Null outside play mode or without a map controller; otherwise the model tile at this
        /// tile's X and Z.
        /// </summary>
        public Model.Tile UnderlyingTile
        {
            get
            {
                if (!Application.isPlaying || !MonoSingleton<Controller.Map.MapController>.Instance)
                {
                    return null;
                }

                return MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(X, Z);
            }
        }

        public HashSet<Building> BuildingsInRange
        {
            get
            {
                // Outside play mode a new empty set is returned each time, so changes made to it
                // are not kept.
                if (!Application.isPlaying)
                {
                    return new HashSet<Building>();
                }

                return UnderlyingTile.BuildingsInRange;
            }
        }

        public int X => Cell.X;

        public int Z => Cell.Z;

        public View.Buildings.ViewBuilding Building => MonoSingleton<Controller.Map.MapController>.Instance.GetViewBuildingAt(this);
        public event OnTileTypeChanged OnTileTypeChangedEvent;

        public CellVisuals CellVisuals => _cellVisuals;

        public Tiles.TypeConfig.TileWorldShaderHelper TileWorldShaderHelper => _shaderHelper;

        public float CleansedTimer => _cleansedTimer;

        public float RevertingTimer => _revertingTimer;

        public bool IsReverting => _isReverting;

        /// <summary>
        /// CellVisuals and Burnable must sit on the same GameObject; both timers start at zero.
        /// </summary>
        private void Awake()
        {
            _cellVisuals = GetComponent<CellVisuals>();
            burnable = GetComponent<Burnable>();

            _cleansedTimer = 0;
            _revertingTimer = 0;
        }

        /// <summary>
        /// Each part is created only while still null, so UpdateVisuals can call Start again and
        /// the existing instances are kept.
        /// </summary>
        private void Start()
        {
            if (_shaderHelper == null)
            {
                _shaderHelper = new Tiles.TypeConfig.TileWorldShaderHelper(this);
            }

            if (_tileEffects == null)
            {
                _tileEffects = new TileEffects(this);
            }

            if (Cell == null)
            {
                Cell = new Cell(transform.position, this);
            }
        }

        private static readonly FloatRange ReversionTimerRange = new FloatRange(10, 20);

        /// <summary>
        /// Only the cleansed timer ticks here, by frame time.
        /// </summary>
        private void Update()
        {
            if (_cleansedTimer > 0)
            {
                _cleansedTimer -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Type is stored before ChangeHeight because the surface height and UpdateVisuals read it;
        /// UpdateVisuals runs Start, so the shader helper exists by the later shader call. The
        /// water cube check compares against the model tile's oldType.
        /// </summary>
        public void SetStartingState(Model.Type type, int height, Model.Region region = Model.Region.None)
        {
            this.type = type;
            ChangeHeight(height, region);
            _shaderHelper.UpdateWorldShaders(type);
            _cellVisuals.SetStartingVisuals(region);

            if (ShouldRunWaterCubeMorph(type, UnderlyingTile.oldType))
            {
                RunWaterCubeMorph(type);
            }
        }

        /// <summary>
        /// The morpher is instantiated once, under the map controller's water parent, at the water
        /// cube height; later calls reuse it and only reset its state.
        /// </summary>
        private void RunWaterCubeMorph(Model.Type newType)
        {
            if (!_waterCubeMorpher)
            {
                _waterCubeMorpher = Instantiate(ScriptableObjectSingleton<Data.PrefabHolder>.Instance.waterCubeMorpherPrefab,
                    new Vector3(X, GetWaterCubeHeight(), Z),
                    Quaternion.identity, MonoSingleton<Controller.Map.MapController>.Instance.waterParent);
            }

            _waterCubeMorpher.SetStartingState(this, newType);
        }

        /// <summary>
        /// Half a unit below the tile height, e.g. height 3 puts the cube at 2.5.
        /// </summary>
        private float GetWaterCubeHeight()
        {
            return height - .5f;
        }

        public void ChangeType(Model.Type newType, bool isUndo = false, Vector3 origin = default, bool playBounce = false,
            bool minorEvent = false)
        {
            // The previous type is captured before overwriting, because the water cube check needs
            // both.
            var oldType = type;
            type = newType;

            // Undo steps never bounce.
            if (playBounce && !isUndo)
            {
                Effects.TileAnims.TileAnimCircleTween.BounceTile(this);
            }

            // Water-morph types skip the shader and landscape refresh; the water cube morpher is
            // started for them below.
            if (!newType.IsWaterMorphType())
            {
                UpdateVisuals(newType);
            }

            _tileEffects.CreateResourceTornado(newType, origin);

            // Minor events change the tile silently.
            if (!minorEvent)
            {
                ScriptableObjectSingleton<Data.AudioHolder>.Instance.PlayTileSound(type);
            }

            if (ShouldRunWaterCubeMorph(newType, oldType))
            {
                RunWaterCubeMorph(newType);
            }
            else if (_waterCubeMorpher)
            {
                Destroy(_waterCubeMorpher.gameObject);
                _waterCubeMorpher = null;
            }

            // Listeners are notified last, after visuals, effects and the water cube are updated.
            OnTileTypeChangedMethod();
        }

        /// <summary>
        /// True for water-morph and river or wetland types, for a river turned into a water
        /// recycler, and for recycler stations on the listed missions. For example, an
        /// AirRecyclerStation is true on SubpolarRiver but false on a mission not listed here.
        /// </summary>
        private bool ShouldRunWaterCubeMorph(Model.Type newType, Model.Type oldType)
        {
            // for all the standard water textures
            if (newType.IsWaterMorphType())
            {
                return true;
            }

            if (newType.ContainsRiverOrWetlands())
            {
                return true;
            }

            if (oldType == Model.Type.River && newType == Model.Type.WaterRecyclerStation)
            {
                return true;
            }
            
            var currentMission = MonoSingleton<Controller.GameController>.Instance.Mission;
            if (currentMission == Model.Mission.TemperateQuarry && newType == Model.Type.AirRecyclerStation)
            {
                return true;
            }
            
            if (currentMission == Model.Mission.ContinentalOutskirt && newType == Model.Type.AirRecyclerStation)
            {
                return true;
            }
            
            if (currentMission == Model.Mission.ContinentalOutskirt && newType == Model.Type.WaterRecyclerStation)
            {
                return true;
            }
            
            if (currentMission == Model.Mission.SubpolarRiver && newType == Model.Type.AirRecyclerStation)
            {
                return true;
            }
            
            if (currentMission == Model.Mission.SubpolarRiver && newType == Model.Type.WaterRecyclerStation)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// One world unit per height level; children are snapped back to the tile origin so they
        /// move with it.
        /// </summary>
        public void ChangeHeight(int newHeight, Model.Region region = Model.Region.None)
        {
            transform.SetY(newHeight * 1f);
            height = newHeight;

            foreach (Transform child in transform)
            {
                child.localPosition = Vector3.zero;
            }

            // The collider is repositioned before the visuals refresh, and the water cube follows
            // the new height.
            UpdateSurfaceHeight();

            UpdateVisuals(type, region);

            if (_waterCubeMorpher != null)
            {
                _waterCubeMorpher.transform.SetY(GetWaterCubeHeight());
            }
        }

        /// <summary>
        /// Surface height = height + type ground offset + surface offset, clamped to at least
        /// -0.5001. For example, height 1 with offsets -0.2 and 0.1 gives 0.9. On TropicalCaldera,
        /// freshwater lakes and ocean rock are fixed at 2.4 after the clamp.
        /// </summary>
        public void UpdateSurfaceHeight()
        {
            var surfaceHeight = height + Tiles.New.Landscape.TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(type, Model.Type.None) +
                                Tiles.New.Landscape.TypeGroundHeightOffsetConfig.GetSurfaceOffsetFromGround(type);
            tileCollider.localPosition = Vector3.zero;
            surfaceHeight = Mathf.Max(surfaceHeight, -.5001f);
            if (MonoSingleton<Controller.GameController>.Instance.Mission == Model.Mission.TropicalCaldera)
            {
                if (type.IsFreshwaterLake() || type == Model.Type.OceanRock)
                {
                    surfaceHeight = 2.4f;
                }
            }
            tileCollider.SetY(surfaceHeight);
        }

        public void ChangeRadioactivity(int newRadioactivity)
        {
            radioactivity = newRadioactivity;

            // Radioactivity changes only refresh the cell visuals, with no region.
            _cellVisuals.UpdateVisuals(Model.Region.None);
        }

        public void ChangePipe(int newPipe, bool isUndo)
        {
            pipe = newPipe;

            // Passes false to UpdatePipe when undoing.
            _cellVisuals.UpdatePipe(!isUndo);
        }

        /// <summary>
        /// Fluids, dry riverbeds and buildings ask the corner landscape tiles to recalculate
        /// relevant landscapes; PoundLock is tested first, so it stays false even if it also counts
        /// as a fluid or building.
        /// </summary>
        public void UpdateVisuals(Model.Type newType, Model.Region region = Model.Region.None)
        {
            var recalculateRelevantLandscapes = false;
            if (newType == Model.Type.PoundLock)
            {
                recalculateRelevantLandscapes = false;
            }
            else if (newType.IsFluid())
            {
                recalculateRelevantLandscapes = true;
            }
            else if (newType == Model.Type.DryRiverbed)
            {
                recalculateRelevantLandscapes = true;
            }
            else if (newType.IsBuilding())
            {
                recalculateRelevantLandscapes = true;
            }

            // we need to call start before the visuals since start initializes the shaderHelper, which is needed for updating the visuals of adjacent land water tiles
            Start();
            _shaderHelper.UpdateWorldShaders(newType);
            _cellVisuals.UpdateVisuals(region);

            // Every corner vertex's landscape tile is refreshed, since neighbouring tiles share
            // those corners.
            foreach (var vert in Cell.cornerVerts.Values)
            {
                vert.LandscapeTile.RecalculateVisuals(recalculateRelevantLandscapes);
            }
        }

        /// <summary>
        /// A throwing subscriber is logged instead of escaping into ChangeType, though subscribers
        /// after it in the invocation list are not called.
        /// </summary>
        protected virtual void OnTileTypeChangedMethod()
        {
            try
            {
                OnTileTypeChangedEvent?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        
        public delegate void OnTileTypeChanged();

        /// <summary>
        /// Skips the centre and the diagonals (|dx|+|dz| == 2), leaving up to four orthogonal
        /// neighbours; missing tiles are left out, so an edge tile gets three and a corner tile
        /// two.
        /// </summary>
        public List<TileNeighbourData> GetFourAdjNeighbourTiles()
        {
            if (_fourAdjNeighbours != null)
            {
                return _fourAdjNeighbours;
            }

            var neighbors = new List<TileNeighbourData>(10);
            for (int deltaX = -1; deltaX <= 1; deltaX++)
            {
                for (int deltaZ = -1; deltaZ <= 1; deltaZ++)
                {
                    if (deltaX == 0 && deltaZ == 0)
                    {
                        continue;
                    }

                    if (Mathf.Abs(deltaX) + Mathf.Abs(deltaZ) == 2)
                    {
                        continue;
                    }

                    var neighbourTile = MonoSingleton<Controller.Map.MapController>.Instance.GetGameplayTile(X + deltaX, Z + deltaZ);
                    if (neighbourTile)
                    {
                        neighbors.Add(new TileNeighbourData(deltaX, deltaZ, this, neighbourTile));
                    }
                }
            }

            _fourAdjNeighbours = neighbors;
            return neighbors;
        }

        /// <summary>
        /// Same as the four-neighbour version but keeps diagonals, so up to eight entries, e.g.
        /// three for a corner tile.
        /// </summary>
        public List<TileNeighbourData> GetEightAdjNeighbourTiles()
        {
            if (_eightAdjNeighbours != null)
            {
                return _eightAdjNeighbours;
            }

            var neighbors = new List<TileNeighbourData>(10);
            for (int deltaX = -1; deltaX <= 1; deltaX++)
            {
                for (int deltaZ = -1; deltaZ <= 1; deltaZ++)
                {
                    if (deltaX == 0 && deltaZ == 0)
                    {
                        continue;
                    }

                    var neighbourTile = MonoSingleton<Controller.Map.MapController>.Instance.GetGameplayTile(X + deltaX, Z + deltaZ);
                    if (neighbourTile)
                    {
                        neighbors.Add(new TileNeighbourData(deltaX, deltaZ, this, neighbourTile));
                    }
                }
            }

            _eightAdjNeighbours = neighbors;
            return neighbors;
        }

        /// <summary>
        /// Not cached; asks the map controller each time.
        /// </summary>
        public GameplayTile GetNeighbourInDir(int deltaX, int deltaZ)
        {
            return MonoSingleton<Controller.Map.MapController>.Instance.GetGameplayTile(X + deltaX, Z + deltaZ);
        }

        /// <summary>
        /// The collider marks the walkable surface; the tile's own transform is the fallback when
        /// none is assigned.
        /// </summary>
        public Vector3 GetSurfacePosition()
        {
            if (tileCollider)
            {
                return tileCollider.transform.position;
            }

            return transform.position;
        }

        public Vector3 GetSurfaceLocalPosition()
        {
            if (tileCollider)
            {
                return tileCollider.transform.localPosition;
            }

            return transform.localPosition;
        }

        /// <summary>
        /// Starts a three-second cleansed window that Update counts down.
        /// </summary>
        public void SetCleansedTimer()
        {
            _cleansedTimer = 3;
        }
    }
}
