/*
 * Shows the skyscraper frame when the building is placed. When a BambooNursery is removed, it
 * places a SkyscraperBamboo building on its root tile. That placement runs a tenth of a second
 * later in a coroutine started through CoroutineUtils, and is skipped if the tile has become a
 * SkyscraperShell by then.
 */
using System.Collections;
using Controller;
using Framework;
using Model;
using Model.Buildings;
using Model.Buildings.City;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

namespace View.Buildings.Tier2
{
    public class ViewBambooNursery : MonoBehaviour, ICallOnPlace, ICallOnRemove
    {
        [SerializeField] private GameObject skyscraperFrame;
        ViewBuilding _viewBuilding;

        /// <summary>
        /// Holds the pending shell coroutine; while it is set, further RemoveBuilding calls start
        /// no second one.
        /// </summary>
        private IEnumerator _shellCreateCoroutine;
        
        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            skyscraperFrame.SetActive(true);
        }

        public void RemoveBuilding()
        {
            if(_viewBuilding.type == Model.Type.BambooNursery && _shellCreateCoroutine == null)
            {
                var rootTile = _viewBuilding.UnderlyingBuilding.RootTile;
                _shellCreateCoroutine = CreateSkyscraperShell(rootTile);
                CoroutineUtils.StartCoroutine(_shellCreateCoroutine);
            }
        }

        IEnumerator CreateSkyscraperShell(Tile t)
        {
            yield return new WaitForSeconds(0.1f);
            // The type is checked after the wait, so it reflects whatever the removal has done to
            // the tile by then.
            if (t.type != Model.Type.SkyscraperShell)
            {
                var skyscraper = (Skyscraper)BuildingFactory.CreateBuilding(Model.Type.SkyscraperBamboo,
                    t.x, t.z);
                MonoSingleton<GameController>.Instance.PlaceBuilding(skyscraper, false, true, false);
            }
        }
        
    }
}
