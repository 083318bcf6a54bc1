/*
 * A singleton holding inspector references for a climate display. These cover target, current and
 * projected climate markers, three circles with outlines, humidity and temperature lines, increase
 * and decrease arrow sets with two thresholds, and a climate cross. The class declares no methods,
 * so nothing here reads or changes these fields.
 */
using UnityEngine;
using UnityEngine.UI;

namespace View.Handlers
{
    /// <summary>
    /// Single-instance access comes from MonoSingleton.
    /// </summary>
    public class OldClimateInterfaceHandler : Utils.MonoSingleton<OldClimateInterfaceHandler>
    {
        [SerializeField] private RectTransform targetClimate;
        [SerializeField] private RectTransform currentClimate;
        [SerializeField] private RectTransform projectedClimateChange;
    
        
        [SerializeField] private Transform cameraTargetPoint;
        [SerializeField] private RectTransform bottomRightCircle;
        
        [SerializeField] private Image outerCircle;
        [SerializeField] private Image middleCircle;
        [SerializeField] private Image innerCircle;
        
        [SerializeField] private Image outerCircleOutline;
        [SerializeField] private Image middleCircleOutline;
        [SerializeField] private Image innerCircleOutline;

        [SerializeField] private Image humidityLine;
        [SerializeField] private Image temperatureLine;
        
        [SerializeField] private Image[] tempIncreaseArrows;
        [SerializeField] private Image[] tempDecreaseArrows;
        [SerializeField] private Image[] humidityIncreaseArrows;
        [SerializeField] private Image[] humidityDecreaseArrows;
        [SerializeField] private float arrowThreshold1;
        [SerializeField] private float arrowThreshold2;

        [SerializeField] private Image climateCross;
        /// <summary>
        /// Private values for width, height and the three radii, which nothing in this class
        /// assigns.
        /// </summary>
        private float _width;
        private float _height;
        private float _oR;
        private float _mR;
        private float _iR;

        private Color _climateCrossColour;
    }
}
