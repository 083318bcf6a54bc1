/*
 * Drives a two-stage progress bar with a percent from 0 to 2: the first vine grower shows the part
 * from 0 to 1 and the second shows the part above 1. Awake works out the bar's left and right edge
 * midpoints from barBorder's world corners, and Start passes them to both growers, so the bounds
 * must exist before Start runs. Opacity is applied to the canvas group and to the leaf and vine
 * materials together. The progress title's auto-sizing follows the current language through the
 * strings controller's LanguageChanged event, which is subscribed in Start and removed in
 * OnDestroy.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Framework;
using RenmeVia;
using RenmeVia.PlatformHandlers;
using UnityEngine;
using Utils;

public class CampaignProgressBar : MonoSingleton<CampaignProgressBar>
{
    public Vector3 CurrentTargetWorldPosition
    {
        get
        {
            // Interpolates along the line between the edge midpoints by _percent, projects that
            // point to the screen, and returns the point 12 units from the camera along the ray
            // through it. For example, 0.5 targets the bar's middle, and values above 1
            // extrapolate past the right end.
            Vector3 screenPos = _camera.WorldToScreenPoint(_bottomLeft + (_bottomRight - _bottomLeft) * _percent);
            
            Ray ray = _camera.ScreenPointToRay(screenPos);
            return _camera.transform.position + ray.direction * 12f;
        }
    }

    public float Percent { get { return _percent; } }
    
    [SerializeField]
    private Camera _camera;
    
    [SerializeField]
    private RectTransform barBorder;

    [SerializeField]
    private Material leafMaterial;
    [SerializeField]
    private Material vineMaterial;
    [SerializeField]
    private VineGrower[] _vineGrowers;
    private int _vineGrowerIndex;

    /// <summary>
    /// AddProgress and SetProgress clamp _percent to 0..2. ImmediatelySetProgress stores it without
    /// clamping.
    /// </summary>
    [SerializeField, Range(0f, .25f)]
    private float _padding; private float _percent;

    [SerializeField]
    private float _height = 2f;
    [SerializeField]
    private FloatRange _width = new FloatRange(5f, 15f);

    private Vector3 _bottomLeft;
    private Vector3 _bottomRight;
    
    [SerializeField, Range(0f, 1f)]
    private float _startPercent;
    
    [SerializeField]
    private StringLookup progressTitle;
    [SerializeField]
    private List<AvailableLanguages> autoSizeProgressTitleForLanguage;
    /// <summary>
    /// Read once in Start, before any language sizing, so every language change begins again from
    /// the designed size.
    /// </summary>
    private float progressTitleDefaultTextSize;

    public override void Awake()
    {
        base.Awake();
        
        UpdateBounds();
        _canvasGroup = GetComponent<CanvasGroup>();
    }
    
    private void OnDestroy()
    {
        if (stringsController != null)
        {
            stringsController.LanguageChanged -= OnLanguageChanged;
        }
    }
    
    private void OnLanguageChanged(AvailableLanguages newLanguage)
    {
        UpdateProgressTitleFontSize(newLanguage);
    }

    private Controller.StringsController stringsController;
    
    private void Start()
    {
        // Any percent set before Start is replaced by _startPercent here.
        _percent = _startPercent;
        
        // The bar needs at least two growers: index 0 is the first stage and index 1 the second.
        _vineGrowers[0].Initialize(_bottomLeft, _bottomRight, _height);
        _vineGrowers[1].Initialize(_bottomLeft, _bottomRight, _height);
        
        stringsController = MonoSingleton<Controller.StringsController>.Instance;
        stringsController.LanguageChanged += OnLanguageChanged;
        if (progressTitle != null)
        {
            // The default size has to be captured before UpdateProgressTitleFontSize touches the
            // text.
            progressTitleDefaultTextSize = progressTitle.text.fontSize;
            UpdateProgressTitleFontSize(stringsController.CurrentLanguage);
        }

        SetOpacity(1f);
    }

    public void Show(bool visible)
    {
        gameObject.SetActive(visible);
    }

    public void AddProgress(float percent)
    {
        _percent += percent;
        // Example: 1.8 + 0.5 = 2.3 clamps to 2, so the second grower receives Clamp01(1.0) = 1.
        _percent = Mathf.Clamp(_percent, 0f, 2f);

        ProgressVineGrowers();
    }

    public void ImmediatelySetProgress(float progress)
    {
        // Each grower gets its Clamp01 share, so 1.3 gives 1 and 0.3. At zero or below, neither
        // grower is updated.
        _percent = progress;
        if (_percent > 0.0f)
        {
            _vineGrowers[0].SetProgress(Mathf.Clamp01(_percent));
            if (_percent > 1.0f)
                _vineGrowers[1].SetProgress(Mathf.Clamp01(_percent - 1.0f));
        }
    }

    public void SetProgress(float percent)
    {
        _percent = percent;
        _percent = Mathf.Clamp(_percent, 0f, 2f);
        
        ProgressVineGrowers();
    }

    /// <summary>
    /// The second grower is updated only while _percent is above 1. If the percent drops below 1,
    /// it keeps its last value.
    /// </summary>
    private void ProgressVineGrowers()
    {
        _vineGrowers[0].SetProgress(Mathf.Clamp01(_percent));
        if (_percent > 1f)
        {
            Debug.Log(Mathf.Clamp01(_percent - 1f));
            _vineGrowers[1].SetProgress(Mathf.Clamp01(_percent - 1f));
        }
    }

    private void UpdateBounds()
    {
        float localWidth = barBorder.GetLocalWidth();
        float localHeight = barBorder.GetLocalHeight();
        
        Vector3[] barCorners = new Vector3[4];
        barBorder.GetWorldCorners(barCorners);
        
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so these two
        // points are the midpoints of the left and right edges.
        _bottomLeft = (barCorners[0] + barCorners[1]) * .5f;
        _bottomRight = (barCorners[2] + barCorners[3]) * .5f;
    }

    private CanvasGroup _canvasGroup;
    
    public void AnimateOpacity(float opacity, float duration)
    {
        float alpha = _canvasGroup.alpha;
        // Tweens a local copy that starts at the canvas group's current alpha. Each step goes
        // through SetOpacity so the materials fade with the canvas.
        DOTween.To(() => alpha, x => alpha = x, opacity, duration)
            .OnUpdate(() =>
            {
                SetOpacity(alpha);
            });
    }

    public void SetOpacity(float opacity)
    {
        _canvasGroup.alpha = opacity;
        
        leafMaterial.SetColor("_Colour", Color.white.WithAlpha(opacity));
        vineMaterial.SetColor("_Colour", Color.white.WithAlpha(opacity));
    }

    private void UpdateProgressTitleFontSize(AvailableLanguages language)
    {
        if (progressTitle == null)
            return;
        
        // Auto-sizing is turned off and the default size restored first, so switching to a
        // language that isn't in the list undoes an earlier auto-size.
        progressTitle.text.enableAutoSizing = false;
        progressTitle.text.fontSize = progressTitleDefaultTextSize;
        if (autoSizeProgressTitleForLanguage.Contains(language))
        {
            progressTitle.text.enableAutoSizing = true;
        }
    }

    private void OnDrawGizmos()
    {
        // In edit mode Awake hasn't run, so the bounds are recomputed on each gizmo pass. The
        // yellow line is the midline, and the green box is _height tall and centred on it.
        if (!Application.isPlaying)
            UpdateBounds();
        Debug.DrawLine(_bottomLeft, _bottomRight, Color.yellow);
        
        Debug.DrawLine(_bottomLeft + transform.up * _height.Half(), _bottomRight + transform.up * _height.Half(), Color.green);
        Debug.DrawLine(_bottomLeft - transform.up * _height.Half(), _bottomRight - transform.up * _height.Half(), Color.green);
        
        Debug.DrawLine(_bottomLeft - transform.up * _height.Half(), _bottomLeft + transform.up * _height.Half(), Color.green);
        Debug.DrawLine(_bottomRight - transform.up * _height.Half(), _bottomRight + transform.up * _height.Half(), Color.green);
    }
}
