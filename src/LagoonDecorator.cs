/*
 * Adds water decoration to lagoon and wetland tiles once, at Start: reeds on tiles at the water's
 * edge, otherwise lilypads. It finds its GameplayTile among its parents and asks the map state
 * whether that tile is on the water's edge. It then places the spawned decorator as a child at the
 * surface height for the tile type.
 */
using Config;
using Controller.Map;
using Framework;
using Model;
using UnityEngine;
using Utils;
using View.Decor;
using View.Tiles.Gameplay;
using View.Tiles.New;
using View.Tiles.New.Landscape;

public class LagoonDecorator : MonoBehaviour
{
    #region Serialized Objects

    [SerializeField]
    private BatchedObjectDecorator reeds;
    [SerializeField]
    private BatchedObjectDecorator lilypads;

    #endregion Serialized Objects

    #region Serialized Fields

    [SerializeField]
    private bool isIdeal = false;

    #endregion Serialized Fields

    #region Fields

    GameplayTile _tile;

    #endregion Fields

    #region Init

    // Start is called before the first frame update
    private void Start()
    {
        _tile = GetComponentInParent<GameplayTile>();

        // Without a parent GameplayTile, or on any other tile type, nothing is spawned.
        if (_tile)
        {
            if (_tile.type == Model.Type.Lagoon || _tile.type == Model.Type.Wetland)
            {
                var myTile = MapController.Instance.MapState.GetTile(_tile.X, _tile.Z);

                // Edge decoration for edge tiles
                if (MapController.Instance.IsTileOnWatersEdge(myTile) && reeds && !isIdeal)
                {
                    // Reeds need an edge tile, an assigned prefab and isIdeal false; with isIdeal
                    // true the code goes on to lilypads.
                    var instance = Instantiate(reeds, transform);
                    // Only Y is overwritten: Lagoon uses the ocean height, Wetland half the
                    // wetland ground offset, while X and Z stay at the parent's position.
                    instance.transform.position = instance.transform.position.WithY(_tile.type == Model.Type.Lagoon ? GameConstants.OceanHeight : TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(Model.Type.Wetland, Model.Type.None) / 2f);

                    // Returning here makes reeds and lilypads mutually exclusive on one tile.
                    return;
                }

                if (lilypads)
                {
                    var instance = Instantiate(lilypads, transform);
                    instance.transform.position = instance.transform.position.WithY(_tile.type == Model.Type.Lagoon ? GameConstants.OceanHeight : TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(Model.Type.Wetland, Model.Type.None) / 2f);

                } 
            }
        }
    }

    #endregion Init
}
