/*
 * When the excavator hill is placed, its model is hidden and a placement particle effect is
 * spawned at its position.
 */
using UnityEngine;
using View.Buildings.Interfaces;

namespace View.Buildings
{
    public class ViewRadialExcavatorHill : MonoBehaviour, ICallOnPlace
    {
        [SerializeField]
        private GameObject model;
        [SerializeField]
        private ParticleSystem placementParticles;
        public void PlaceBuilding(bool isLoadingFromSave)
        {
            model.SetActive(false);
            // The particle instance is not parented to the hill.
            Instantiate(placementParticles, transform.position, Quaternion.identity);
        }
    }
}
