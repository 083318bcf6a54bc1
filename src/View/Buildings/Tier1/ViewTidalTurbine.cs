/*
 * Every frame, sets the building model's y coordinate to 0 through SetY.
 */
using Framework;
using UnityEngine;

namespace View.Buildings.Tier1
{
    public class ViewTidalTurbine : MonoBehaviour
    {
        private ViewBuilding _viewBuilding;
        private bool _isPlaced;

        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        void Update()
        {
            Transform t;
            (t = _viewBuilding.buildingModel.transform).SetY(0);
        }
    }
}
