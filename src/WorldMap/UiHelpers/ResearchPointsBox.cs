/*
 * Declares a serialized research points label plus fields for earlier point totals and a timer,
 * with no methods.
 */
using DG.Tweening;
using Data;
using Global;
using TMPro;
using UnityEngine;

namespace WorldMap.UiHelpers
{
    public class ResearchPointsBox : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _researchPointsText;

        private int _prevPoints;
        //The prev points this frame
        private int _prevFrameResearchPoints;
        private float _ticker;
    }
}
