/*
 * Keeps tree props and greenery at a tile in step with its type through the
 * PersistentPropsController singleton. At setup the model tile decides: dead forest, forest and
 * beehive tiles get a tree, and the living ones are made fully green. Later updates read the view
 * tile's type: forests gain a missing tree and greenery, bare ground loses its greenery, and water
 * types lose their prop.
 */
namespace View.Tiles.Gameplay
{
    using Framework;
    using Model;
    using UnityEngine;
    using Utils;

    public class PersistentPropsHelper
    {
        /// <summary>
        /// Reads the model tile, not the view tile, and does nothing without a map controller.
        /// </summary>
        public void SetStartingPersistentPropsForTile(GameplayTile gameplayTile)
        {
            if (!MonoSingleton<Controller.Map.MapController>.Instance)
            {
                return;
            }

            var tile = MonoSingleton<Controller.Map.MapController>.Instance.MapState.GetTile(gameplayTile.X, gameplayTile.Z);
            if (tile.type == Model.Type.DeadForest || tile.type == Model.Type.Forest || tile.type == Model.Type.Beehive)
            {
                // A beehive that was deciduous forest gets no tree from here.
                if (tile.type == Model.Type.Beehive && tile.oldType == Model.Type.DeciduousForest)
                {
                    return;
                }

                MonoSingleton<Controller.PersistentPropsController>.Instance.AddPropAt(ScriptableObjectSingleton<Data.PrefabHolder>.Instance.treePrefab,
                    gameplayTile.X, gameplayTile.Z);
                gameplayTile.hasTree = true;

                // Dead forests get the tree without greenery.
                if (tile.type != Model.Type.DeadForest)
                {
                    MonoSingleton<Controller.PersistentPropsController>.Instance.MakeCompletelyGreenAt(gameplayTile.X, gameplayTile.Z);
                }
            }
        }

        /// <summary>
        /// Returns early without a props controller.
        /// </summary>
        public void UpdatePersistentPropsForTile(GameplayTile gT)
        {
            if (!MonoSingleton<Controller.PersistentPropsController>.Instance)
            {
                return;
            }

            if (gT.type == Model.Type.Forest)
            {
                // A tree is added only where no prop exists yet, so repeated updates do not stack
                // trees.
                if (!MonoSingleton<Controller.PersistentPropsController>.Instance.HasPropAt(gT.X, gT.Z))
                {
                    MonoSingleton<Controller.PersistentPropsController>.Instance.AddPropAt(ScriptableObjectSingleton<Data.PrefabHolder>.Instance.treePrefab,
                        gT.X, gT.Z);
                    gT.hasTree = true;
                }

                MonoSingleton<Controller.PersistentPropsController>.Instance.MakeCompletelyGreenAt(gT.X, gT.Z);
            }
            else if (gT.type == Model.Type.Ash || gT.type == Model.Type.Soil || gT.type == Model.Type.Wasteland || gT.type == Model.Type.DirtySnow)
            {
                // Ash, soil, wasteland and dirty snow keep any prop but lose all greenery.
                MonoSingleton<Controller.PersistentPropsController>.Instance.RemoveAllGreenAt(gT.X, gT.Z);
            }
            else if (gT.type.IsWaterTextureType())
            {
                // Water types remove the prop entirely.
                MonoSingleton<Controller.PersistentPropsController>.Instance.RemovePropAt(gT.X, gT.Z);
            }
        }
    }
}
