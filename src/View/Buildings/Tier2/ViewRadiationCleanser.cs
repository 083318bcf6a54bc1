/*
 * Once placed, cleanses radioactivity around the building on a repeating timer. Update counts down
 * from reloadTime. At zero, CleanseTiles builds one Command holding a Delta for each radioactive
 * tile within Range: Wasteland becomes Soil and other tiles keep their type. The command also
 * locks those tiles and runs through GameController. CleanseTiles then starts a tile wave over the
 * locked tiles and plays the animation and effect.
 */
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Model.Commands;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using View.Effects.TileAnims;

namespace View.Buildings.Tier2
{
    public class ViewRadiationCleanser : MonoBehaviour, ICallOnPlace
    {        
        [SerializeField] private float reloadTime;
        [FormerlySerializedAs("sprinklerEffect")]
        [SerializeField] private ParticleSystem effect;
        [SerializeField] private Animation modelAnimation;

        float _timer;
        ViewBuilding _viewBuilding;

        /// <summary>
        /// False until PlaceBuilding, so nothing is cleansed before placement.
        /// </summary>
        bool _canTarget;
        
        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        void Update()
        {
            if (!_canTarget)
                return;
            
            _timer -= Time.deltaTime;
            if (_timer <= 0)
            {
                _timer = reloadTime;
                CleanseTiles();
            }
        }

        void CleanseTiles()
        {
            var tilesInRadius = _viewBuilding.UnderlyingBuilding.GetTilesInCircle(_viewBuilding.UnderlyingBuilding.Range);
            var deltaList = new List<Delta>();
            var tilesToLock = new List<Vector2Int>();

            foreach (var t in tilesInRadius)
            {
                if (t.radioactivity > 0)
                {
                    var newTileType = t.type == Model.Type.Wasteland ? Model.Type.Soil : t.type;

                    deltaList.Add(new Delta(t, newTileType, null, null, -99, null, null, true));
                    
                    tilesToLock.Add(new Vector2Int(t.x, t.z));
                }

                var gt = MonoSingleton<MapController>.Instance.GetGameplayTile(t.x, t.z);
                // Every tile in the circle gets its cleansed timer set, radioactive or not.
                gt.SetCleansedTimer();
            }

            // The command is built and executed even when no tile was radioactive; its delta list
            // is then empty.
            var newState = new Command(deltaList)
            {
                TilesToLock = new List<Vector2Int>(tilesToLock)
            };
            
            MonoSingleton<GameController>.Instance.ExecuteCommand(newState);

            TileAnimCircleTween.CreateTileWaveOutwards(new Vector2Int(_viewBuilding.X, _viewBuilding.Z),
                                tilesToLock.ToHashSet(),
                             delay: 1.0f, ringWaitTime: 0.15f);
            
            PlayEffect();
        }

        void PlayEffect()
        {
            modelAnimation.Play();
            effect.Play();
        }
        
        public void PlaceBuilding(bool isLoadingFromSave)
        {
            _canTarget = true;
            // A timer of 0 makes the first cleanse happen on the next Update, then every
            // reloadTime seconds.
            _timer = 0;
        }
    }
}
