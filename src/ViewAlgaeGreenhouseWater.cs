/*
 * When the building is placed, whether from a save or not, hides its model and spawns kelp
 * particles at this position's x and z, at ocean height.
 */
using Config;
using Framework;
using UnityEngine;
using View.Buildings;

public class ViewAlgaeGreenhouseWater : MonoBehaviour, ICallOnPlace
{
    [SerializeField] private GameObject buildingModel;
    [SerializeField] private ParticleSystem kelpParticles;
    private ViewBuilding _viewBuilding;

    private void Awake()
    {
        _viewBuilding = GetComponent<ViewBuilding>();
    }

    public void PlaceBuilding(bool isLoadingFromSave)
    {
        buildingModel.SetActive(false);
        Instantiate(kelpParticles, transform.position.WithY(GameConstants.OceanHeight), Quaternion.identity);
    }
}
