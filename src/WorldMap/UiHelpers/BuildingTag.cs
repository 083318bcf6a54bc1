/*
 * Holds one text label that InfoPanel fills with a building tag name.
 */
using TMPro;
using UnityEngine;

namespace WorldMap.UiHelpers
{
    public class BuildingTag : MonoBehaviour
    {
        [SerializeField] protected TextMeshProUGUI label;

        public void SetLabel(string s)
        {
            label.text = s;
        }
    }

}
