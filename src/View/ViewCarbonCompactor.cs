/*
 * When the building is placed, waits treeChangeDelay seconds and then walks the tree tiles
 * recorded on the placed building. For each one, it syncs and unlocks the map tile and sends a
 * resource effect from half a unit above that tile to the building's position plus
 * leavesReceiverOffset.
 */
using System.Collections;
using System.Collections.Generic;
using View.Buildings;
using View.Handlers;
using Controller;
using Controller.Map;
using Model;
using Model.Buildings.Tier1;
using UnityEngine;
using Utils;

namespace View
{
    public class ViewCarbonCompactor : MonoBehaviour, ICallOnPlace
    {
        [SerializeField] private float treeChangeDelay = 1.25f;
        [SerializeField] private Vector3 leavesReceiverOffset;
        private ViewBuilding _viewBuilding;

        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }
        public void PlaceBuilding(bool isLoadingFromSave)
        {
            StartCoroutine(TreeEffects());
            Debug.Log("Place Building".Magenta());
        }

        private IEnumerator TreeEffects()
        {
            yield return new WaitForSeconds(treeChangeDelay);
            // The cast requires the view's underlying building to be a CarbonCompactor, and a null
            // tile list ends the coroutine without effects.
            List<Tile> TreeTiles = ((CarbonCompactor)_viewBuilding.UnderlyingBuilding).TreeTiles;
            Debug.Log("Should be clearing trees now".Magenta());
            if (TreeTiles is null) yield break;
            foreach (var tile in TreeTiles)
            {
                Vector2Int vT = new Vector2Int(tile.x, tile.z);
                MapSyncController.Instance.ManuallySyncTile(vT);
                MapSyncController.Instance.UnlockTile(vT);
                Vector3 fromPos = MapController.Instance.GetGameplayTile(vT).transform.position + Vector3.up * 0.5f;
                ResourceTornadoHandler.Instance.SendResourcesFromAtoB(fromPos, transform.position + leavesReceiverOffset);
            }

        }
    }
}
