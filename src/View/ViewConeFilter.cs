/*
 * Shows only the model whose index equals the building's rotation, and moves the building's power
 * point to that model's third child.
 */
using Model.Buildings.Interfaces;
using UnityEngine;using View.Buildings;

namespace View
{
    public class ViewConeFilter : MonoBehaviour, ITrackRotation
    {
        [SerializeField]
        GameObject[] models;

        private ViewBuilding _viewBuilding;

        public void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        public void Start()
        {
            
        }

        private void SetModelFromRotation(int rotation)
        {
            for (var i = 0; i < models.Length; i++)
            {
                models[i].SetActive(i == rotation);
            }
            
            // The rotation must be a valid index into models, and each model needs at least three
            // children.
            _viewBuilding.UpdatePowerPoint(models[rotation].transform.GetChild(2).position);
        }

        public void TrackRotation(IRotatable rotatable)
        {
            SetModelFromRotation(rotatable.GetRotation());
        }
    }
}
