/*
 * Builds fence nets along the edges where the littarium's beach tiles meet dry land of the same
 * height, then reveals them as a spreading wave. PlaceBuilding creates one hidden net per
 * qualifying beach/neighbour pair and starts ShowNets. ShowNets first shows the nets near covered
 * tiles. It then keeps revealing hidden nets that sit beside an already shown one, with a dust
 * poof and sound. Finally it parents every net to the building model.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Lib;
using Model;
using Model.Buildings;
using Model.Helpers;
using SoundManager;
using UnityEngine;
using Utils;
using View.Effects.TileAnims;
using View.Handlers;
using Random = UnityEngine.Random;

namespace View.Buildings.Tier2
{
    public class ViewLittarium : MonoBehaviour, ICallOnPlace, ICallOnRemove
    {
        [SerializeField] private GameObject netPrefab;
        private ViewBuilding _vb;
        /// <summary>
        /// Nets created by the last PlaceBuilding; RemoveBuilding destroys the ones still alive.
        /// </summary>
        private List<GameObject> _nets;

        private void Awake()
        {
            _vb = GetComponent<ViewBuilding>();
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            // The HashSet drops duplicate coordinates, so no tile is processed twice.
            var nettingCoords = new HashSet<Vector2Int>(_vb.UnderlyingBuilding.CoordsToAnimateAndUnlock);
            _nets = new List<GameObject>();

            foreach (var vector2Int in nettingCoords)
            {
                var t = MonoSingleton<MapController>.Instance.MapState.GetTile(vector2Int.x, vector2Int.y);

                if (t.type == Type.Beach || t.type == Type.BeachVegetation)
                {
                    var beachNeighbours = t.Get4Neighbours();

                    foreach (var neighbour in beachNeighbours)
                    {
                        // One net is made per qualifying side: a beach tile with two land
                        // neighbours at its own height gets two nets.
                        if (t.height == neighbour.height &&
                            !neighbour.type.IsBeachTextureType() &&
                            !neighbour.type.IsWaterTextureType())
                        {
                            InstantiateNetting(t, neighbour);
                        }
                    }
                }
            }

            StartCoroutine(ShowNets());
        }
        
        private IEnumerator ShowNets()
        {
            // Seeds the wave: every net within 2 units of a covered tile on the ground plane is
            // shown at once, without effects.
            _vb.UnderlyingBuilding.LoopOverTilesBuildingCovers(t =>
            {
                var pos = new Vector3(t.x, 0, t.z);
                EnableNetsWithinDistance(pos, 2f);
            });

            // Caps the reveal loop at 1000 passes; running out logs BREAKER.
            var breaker = 1000;
            
            do
            {
                var allProcessed = true;

                // A temporary array is needed to avoid the collection modified exception
                foreach (var net in _nets.ToArray())
                {
                    // A hidden net is shown when some shown net is closer than 1.05 on the ground
                    // plane; each reveal waits 0.05 s so the wave steps visibly.
                    if (!net.activeInHierarchy && EnabledNetsWithinDistance(net.transform.position, 1.05f))
                    {
                        yield return new WaitForSeconds(0.05f);
                        MonoSingleton<ParticleEffectsHandler>.Instance.PlayDustPoof(net.transform.position);
                        ScriptableObjectSingleton<AudioHolder>.Instance.littariumFenceSound.Play(net.transform.position);
                        net.gameObject.SetActive(true);
                        allProcessed = false;
                    }
                }
                
                yield return new WaitForSeconds(0.05f);
                    
                // The loop ends after a pass that reveals no new net.
                if (allProcessed)
                    break;
                
            } while (--breaker > 0);

            if (breaker <= 0)
            {
                Debug.Log("BREAKER".Bold().Color(Color.red));
            }
            
            // After a further 3 s the nets are parented to the building model, so from then on
            // they move with it.
            yield return new WaitForSeconds(3f);
            
            foreach (var net in _nets)
            {
                net.transform.SetParent(_vb.buildingModel.transform);
            }
        }

        private void EnableNetsWithinDistance(Vector3 pos, float distance)
        {
            foreach (var net in _nets)
            {
                // Both points are flattened to y 0, so height differences are ignored.
                var netGroundPos = net.transform.position.WithY(0);
                var groundPos = pos.WithY(0);
                if (Vector3.Distance(netGroundPos, groundPos) < distance && !net.gameObject.activeInHierarchy)
                    net.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Returns true as soon as one active net lies within distance of pos on the ground plane,
        /// and false if none does.
        /// </summary>
        private bool EnabledNetsWithinDistance(Vector3 pos, float distance)
        {
            foreach (var net in _nets)
            {
                var netGroundPos = net.transform.position.WithY(0);
                var groundPos = pos.WithY(0);
                if (Vector3.Distance(netGroundPos, groundPos) < distance && net.gameObject.activeInHierarchy)
                    return true;
            }

            return false;
        }

        private void InstantiateNetting(Tile sandT, Tile landT)
        {
            var sandTile = MonoSingleton<MapController>.Instance.GetGameplayTile(sandT.x, sandT.z);
            var landTile = MonoSingleton<MapController>.Instance.GetGameplayTile(landT.x, landT.z);
            // The net sits midway between the two tile centres.
            var pos = sandTile.transform.position + landTile.transform.position;
            pos /= 2f;

            Vector3 dir = (sandTile.transform.position - landTile.transform.position).normalized;
            var rotation = 0f;

            // When dir has no z component, the pair lies along x and the net is turned 90°;
            // otherwise it keeps rotation 0.
            if (Vector3.Dot(Vector3.forward, dir) == 0)
            {
                rotation = 90f;
            }

            GameObject net = Instantiate(netPrefab, pos, Quaternion.identity);
            net.transform.Rotate(Vector3.up, rotation);
            // Created hidden; ShowNets reveals it.
            net.gameObject.SetActive(false);

            _nets.Add(net);
        }

        public void RemoveBuilding()
        {
            foreach (var net in _nets)
            {
                // Skips nets already destroyed elsewhere.
                if(net)
                    Destroy(net);
            }
        }
    }
}
