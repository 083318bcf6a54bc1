/*
 * Hides the rolling drums in Start and shows them whenever PlaceBuilding is called.
 */
using UnityEngine;

namespace View.Buildings.Tier2
{
    public class ViewChaparralum : MonoBehaviour, ICallOnPlace
    {
        [SerializeField] private GameObject rollingDrums;
        
        void Start()
        {
            rollingDrums.SetActive(false);
        }
        
        public void PlaceBuilding(bool isLoadingFromSave)
        {
            rollingDrums.SetActive(true);
        }
        
    }
}
