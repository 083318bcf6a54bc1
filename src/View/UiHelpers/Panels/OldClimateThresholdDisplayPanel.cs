/*
 * Holds a conditions text and an effects text, and has a helper that wraps a string in a
 * TextMeshPro colour tag built from the colour's hex value.
 */
using Data.Climate;
using Framework;
using TMPro;
using UnityEngine;

namespace View.UiHelpers.Panels
{
    public class OLDClimateThresholdDisplayPanel : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI conditionsText;

        [SerializeField]
        TextMeshProUGUI effectsText;
        
        string SurroundStringWithColor(string s, Color color)
        {
            return $"<color=#{color.ToHex()}>{s}</color>";
        }
    }
}
