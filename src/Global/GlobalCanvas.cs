/*
 * Drives a persistent full-screen overlay used for scene transitions. The fade methods set the
 * overlay colour and tween its canvas group alpha with DOTween, switch the loading indicator
 * objects on or off, and show or hide the auto-save notice. A separate loading slider is advanced
 * by increments and reset, with an immediate layout rebuild each time. The first instance survives
 * scene loads, and later copies destroy themselves in Awake. When FadeFromColor completes, it
 * stops any coroutine stored in AnimationRoutine and raises _forceBreak, which FadeToColor clears
 * again.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Global {
  public class GlobalCanvas : MonoSingleton<GlobalCanvas> {
    [SerializeField]
    Image fullscreenImage;

    [SerializeField]
    public CanvasGroup fullscreenCanvasGroup;

    [SerializeField]
    public CanvasGroup generatingCanvasGroup;

    [SerializeField]
    public CanvasGroup loadingCanvasGroup;

    [SerializeField]
    public CanvasGroup savesAutoCanvasGroup;

    [SerializeField]
    public Canvas globalCanvas;

    [SerializeField]
    public Slider loadingSlider;

    [SerializeField]
    TextMeshProUGUI versionText;

    [SerializeField]
    GameObject[] loading;

    public Color FullscreenColor => fullscreenImage.color;

    private static GlobalCanvas _instance;

    bool _forceBreak = false;

    public System.Collections.IEnumerator AnimationRoutine;

    /// <summary>
    /// Keeps only the first instance: it is made persistent across scene loads and fills in the
    /// version label, while any later copy deactivates and destroys its own GameObject.
    /// </summary>
    public override void Awake() {
      base.Awake();
      if (_instance == null) {
        DontDestroyOnLoad(this);
        _instance = this;
        versionText.text = "Terra Nil - " + Application.version;
      } else {
        gameObject.SetActive(false);
        Destroy(gameObject);
      }
    }

    /// <summary>
    /// Sets the overlay colour at once and fades alpha up to 1. With startFromZero false, the fade
    /// starts from whatever alpha the group already has, so a half-finished fade continues rather
    /// than restarting from transparent.
    /// </summary>
    public void FadeToColor(
      Color endCol,
      float duration,
      float delay = 0,
      bool startFromZero = true,
      bool showLoading = true,
      bool showProgressSaved = false) {
      fullscreenImage.color = endCol;

      if (startFromZero) {
        fullscreenCanvasGroup.alpha = 0;
      }

      fullscreenCanvasGroup.DOFade(1, duration).SetDelay(delay);

      _forceBreak = false;

      foreach (var g in loading) {
        g.SetActive(showLoading);
      }

      savesAutoCanvasGroup.alpha = showProgressSaved ? 1 : 0;
    }

    public void FadeFromColor(
      Color startCol,
      float duration,
      float delay = 0,
      bool startFromOne = true,
      bool showLoading = true) {
      fullscreenImage.color = startCol;

      if (startFromOne) {
        fullscreenCanvasGroup.alpha = 1;
      }

      foreach (var g in loading) {
        g.SetActive(showLoading);
      }

      // The callback runs when this fade completes, including when KillFadeCanvasTweens forces
      // completion, and only then stops and clears AnimationRoutine.
      fullscreenCanvasGroup.DOFade(0, duration).SetDelay(delay).OnComplete(() => {
      if (AnimationRoutine != null) {
          StopCoroutine(AnimationRoutine);
          AnimationRoutine = null;
          }
        
        _forceBreak = true;
      });
    }

    public void KillFadeCanvasTweens() {
      // Passing true completes the running fades instead of just stopping them, so the overlay
      // jumps to its target alpha and completion callbacks fire.
      fullscreenCanvasGroup.DOKill(true);
    }

    /// <summary>
    /// Progress is added to the current value, so callers pass increments rather than totals. For
    /// example, 0.1 followed by 0.15 leaves the bar at 0.25. The Slider clamps the value to its
    /// range.
    /// </summary>
    public void AddLoadingBarProgress(float progress) {
      loadingSlider.value += progress;
      LayoutRebuilder.ForceRebuildLayoutImmediate(loadingSlider.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Reactivates the slider and sets it back to 0, so the next load starts from an empty bar.
    /// </summary>
    public void ResetLoadingBar() {
      loadingSlider.gameObject.SetActive(true);
      loadingSlider.value = 0;
      LayoutRebuilder.ForceRebuildLayoutImmediate(loadingSlider.GetComponent<RectTransform>());
    }
    public void ShowVersionText() {
      if (versionText) {
          versionText.gameObject.SetActive(true);
        }
    }
    public void HideVersionText() {
      if (versionText) {
        versionText.gameObject.SetActive(false);  
      }
    }

    public void ToggleVersionText(bool on) {
      if (versionText) {
        versionText.gameObject.SetActive(on);
      }
    }
  }
}
