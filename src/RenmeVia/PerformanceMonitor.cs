/*
 * Holds the inspector setup for an on-screen performance readout: the canvas, the text labels for
 * frame rate, CPU, GPU, memory, render and light figures, two refresh intervals, and an optional
 * list of canvas scales keyed by vertical resolution.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace RenmeVia;

public class PerformanceMonitor : MonoBehaviour
{
    #region Inspector

    private const int DefaultCount = 4;

    [Tooltip(
        "Apply a canvas scale based on a screen resolution. Leaving this list empty will not apply any scaling, and will allow you to use a canvas scaler. If this list is populated you must specify all scales you want. A canvas scaler will no longer work.")]
    [SerializeField]
    List<ResolutionToScreenScale> resolutionToScreenScale;

    [SerializeField]
    Canvas canvas;

    [SerializeField]TextMeshProUGUI fpsLabel;
    [SerializeField]TextMeshProUGUI cpuLabel;
    [SerializeField]TextMeshProUGUI gpuLabel;
    [SerializeField]TextMeshProUGUI memoryLabel;
    [SerializeField]
    TextMeshProUGUI renderLabel;
    [SerializeField]
    TextMeshProUGUI lightsLabel;

    [SerializeField]
    float sceneSearchRefreshInterval = -1f;
    [SerializeField]
    float uiRefreshInterval = 0.5f;
    #endregion Inspector

    #region Classes

    /// <summary>
    /// Maps one vertical resolution to the canvas scale to use for it; it is serializable so
    /// entries can be edited in the inspector list.
    /// </summary>
    [Serializable]
    public class ResolutionToScreenScale
    {
        public float VerticalResolution;

        public float Scale;
    }


    #endregion Classes
}
