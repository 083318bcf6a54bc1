/*
 * Spawns one batched decoration under a tile whose type is listed in affectedTypes, using the edge
 * decorator on edge tiles and the interior one otherwise, and can lift it to the water surface.
 */
using View.Tiles.New;
using View.Tiles.New.Landscape;
using Config;
using Controller.Map;
using Framework;
using Model;
using UnityEngine;
using Utils;
using View.Decor;
using View.Tiles.Gameplay;

public class LakeDecorator : MonoBehaviour
{
    #region Serialized Fields

    [SerializeField]
    private Type[] affectedTypes;

    [SerializeField]
    private BatchedObjectDecorator edgeDecorator;

    [SerializeField]
    private BatchedObjectDecorator interiorDecorator;

    [SerializeField]
    private bool isIdeal = false;

    [SerializeField]
    private bool moveToSurface = false;

    #endregion Serialized Fields

    #region Fields

    GameplayTile _tile;

    #endregion Fields

    #region Init

    private void Start()
    {
        _tile = GetComponentInParent<GameplayTile>();

        if (_tile && affectedTypes.Contains(_tile.type))
        {
            // A map tile height of exactly 2 is what marks an edge tile here.
            bool isEdgeTile = MapController.Instance.MapState.GetTile(_tile.X, _tile.Z).height == 2;

            BatchedObjectDecorator objectDecorator = null;

            // Edge tiles fall back to interiorDecorator when no edgeDecorator is set; if neither
            // is set, nothing is spawned.
            if (isEdgeTile && edgeDecorator)
            {
                objectDecorator = edgeDecorator; 
            }
            else if (interiorDecorator)
            {
                objectDecorator = interiorDecorator;
            }

            if (objectDecorator != null)
            {
                BatchedObjectDecorator instance = Instantiate(objectDecorator, transform);

                if (moveToSurface)
                {
                    // Same surface rule as LagoonDecorator: ocean height for Lagoon, half the
                    // wetland ground offset for any other affected type.
                    instance.transform.position = instance.transform.position.WithY(_tile.type == Model.Type.Lagoon ? GameConstants.OceanHeight : TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(Type.Wetland, Type.None) / 2f);
                }
            }

        }
    }

    #endregion Init
}
