/*
 * On placement, rotates rubble by checking four neighbour pairs in a fixed order. A neighbour
 * counts when it is concrete one height above the rubble, or rubble at the same height. The model
 * position also gets a tiny random offset.
 */
using Controller.Map;
using Model;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;

namespace View.Buildings.Tier1
{
    public class ViewRubble : MonoBehaviour, ICallOnPlace
    {
        private ViewBuilding _viewBuilding;

        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            GameplayTile rubbleTile = MonoSingleton<MapController>.Instance.GetGameplayTile(_viewBuilding.X, _viewBuilding.Z);
            float rotation = 0.0f;
            
            // Order tried: +x with +z gives 0, -x with +z gives 270, -x with -z gives 180, +x with
            // -z gives 90. When no pair matches, the rotation stays 0.
            if (IsValidConcreteTile(rubbleTile, rubbleTile.GetNeighbourInDir(1, 0))
                && IsValidConcreteTile(rubbleTile, rubbleTile.GetNeighbourInDir(0, 1)))
                rotation = 0f;
            else if (IsValidConcreteTile(rubbleTile, rubbleTile.GetNeighbourInDir(-1, 0))
                     && IsValidConcreteTile(rubbleTile, rubbleTile.GetNeighbourInDir(0, 1)))
                rotation = 270f;
            else if (IsValidConcreteTile(rubbleTile, rubbleTile.GetNeighbourInDir(-1, 0))
                     && IsValidConcreteTile(rubbleTile, rubbleTile.GetNeighbourInDir(0, -1)))
                rotation = 180f;
            else if (IsValidConcreteTile(rubbleTile, rubbleTile.GetNeighbourInDir(1, 0))
                     && IsValidConcreteTile(rubbleTile, rubbleTile.GetNeighbourInDir(0, -1)))
                rotation = 90f;

            _viewBuilding.buildingModel.transform.rotation = Quaternion.Euler(0f,rotation,0f);
            // Moves the model by less than 0.0001 in a random direction.
            _viewBuilding.buildingModel.transform.position +=  Random.insideUnitSphere * 0.0001f;
        }

        private bool IsValidConcreteTile(GameplayTile o, GameplayTile n)
        {
            return (n.type == Type.Concrete && n.height == o.height + 1) || (n.type == Type.Rubble && n.height == o.height);
        }
    }
}
