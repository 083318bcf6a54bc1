/*
 * Fetches its ViewBuilding in Awake; placement triggers no visual of its own here.
 */
using UnityEngine;

namespace View.Buildings.Tier2
{
    public class ViewSeismicResonator : MonoBehaviour, ICallOnPlace
    {
        ViewBuilding _viewBuilding;
        
        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
        }
    }
}
