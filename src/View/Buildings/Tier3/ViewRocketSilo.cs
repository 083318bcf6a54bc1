/*
 * On placement, plays the silo's placement sound and spawns a drone through DroneController.
 */
using Global;
using SoundManager;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using ViewBuilding = View.Buildings.ViewBuilding;

namespace View.Buildings.Tier3
{
    public class ViewRocketSilo : MonoBehaviour, ICallOnPlace
    {
        private ViewBuilding _viewBuilding;
        [SerializeField]
        private EffectSoundBank placementSound;

        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        void Start()
        {
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            placementSound.Play();
            // The spawn is skipped when no DroneController instance is present.
            if (DroneController.Instance)
            {
                DroneController.Instance.Spawn();
            }
        }
    }
}
