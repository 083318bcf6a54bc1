/*
 * Base behaviour for a power button and the map interaction that goes with it. Each frame, Update
 * greys the button out when currency is below GetCost, fades a first-appearance highlight five
 * seconds after it is enabled, and counts down a hover timer that shows an info popup. Subclasses
 * supply PollInput and GetHighlightTiles and may override the cost, payment and select hooks.
 * _isReady is cleared on deselect or by DeselectOrContinue, and subclasses set it back with
 * SetReady on their next poll. Shared helpers project an off-map pointer onto the ground and
 * collect tiles within a circle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using DG.Tweening;
using Framework;
using Menus;
using Model;
using Model.Commands;
using SoundManager;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Utils.MonoBehaviourMethodExtensions;
using Utils.UiAnimation;
using View.Animals;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using View.UiHelpers;
using Object = UnityEngine.Object;

namespace Lib.Powers
{
  public class Power : TouchablePopUp, IPointerClickHandler, ISelectHandler, IDeselectHandler
  {
    [SerializeField] private TextMeshProUGUI costText;
    /// <summary>
    /// Returned by the default GetCost, which the label, the interactable check and PayCost all
    /// read.
    /// </summary>
    [SerializeField] private int cost;
    [SerializeField] public Model.Power powerType;
    [SerializeField] protected string popupStringKey;
    [SerializeField] private float hoverDurationToShowInfo;
    [SerializeField] private GameObject selectionAnim;
    [SerializeField] public Transform resourceTornadoArchPoint;
    [SerializeField] private Image firstAppearanceHighlight;

    public GameplayTile HitTile => _hitTile;
    public bool IsEnabled => _isEnabled;
    protected bool IsReady => _isReady;
    public Button Button => _button;
    
    public virtual bool CancelOnBuildingReSelect => true;
    public virtual bool EnablePowerHighlightUI => false;
    public virtual bool SkipBuildingHighlightReset => false;
    public virtual bool UpdateTouchUILabelWithPowerInteractions => false;
    public virtual bool DragHandleHasDashedLine => true;
    public virtual string PowerLabel => "N/A";
    public virtual string PowerActionName => "N/A";

    /// <summary>
    /// Made only in touch mode by CheckToCreateOutOfBoundsTouchTileHighlight.
    /// </summary>
    [SerializeField] private GameObject outOfBoundsToughHighlightPrefab;
    protected GameObject outOfBoundsTouchHighlight;
    
    protected GameplayTile _hitTile;
    private bool _isEnabled;
    private bool _isReady;
    /// <summary>
    /// Static, so it is shared by every power button: leaving one and entering another within 0.25
    /// seconds shows the popup at once.
    /// </summary>
    private static float _timeSinceLastHovered;
    private Button _button;
    private bool _isHovering;
    private float _hoverTime;
    private RectTransform _rectTransform;
    private Vector3 _prevMousePos;

    /// <summary>
    /// Needs a ButtonContainerBackground in a parent. A power whose EnablePower did not run first
    /// switches itself off here.
    /// </summary>
    private void Awake()
    {
      _button = GetComponent<Button>();
      _rectTransform = GetComponent<RectTransform>();
      selectionAnim.SetActive(false);
      GetComponentInParent<ButtonContainerBackground>().children.Add(gameObject);

      if (!_isEnabled)
      {
        gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// The cost label is refreshed each time the button becomes active.
    /// </summary>
    protected virtual void OnEnable()
    {
      int cost = GetCost();
      costText.text = cost.ToString();

      EnableHighlight();
    }

    public void EnableHighlight()
    {
      if (firstAppearanceHighlight)
      {
        firstAppearanceHighlight.enabled = true;
        firstAppearanceHighlight.color = Color.white;
        // Update counts this down and starts a one-second fade when it crosses zero.
        _highlightTicker = 5f;
      }
    }
    
    public virtual void EnablePower()
    {
      _isEnabled = true;
      gameObject.SetActive(true);
      // Marking the tweener hidden first makes Show play from the hidden state.
      GetComponent<UiTweener>().IsHidden = true;
      GetComponent<UiTweener>().Show();
    }

    /// <summary>
    /// Only hides through the tweener; the GameObject stays active.
    /// </summary>
    public virtual void DisablePower()
    {
      _isEnabled = false;
      GetComponent<UiTweener>().Hide();
    }

    public virtual void SelectPower()
    {
      if (firstAppearanceHighlight)
      {
        firstAppearanceHighlight.enabled = false;
      }
    }

    protected void CheckToCreateOutOfBoundsTouchTileHighlight()
    {
      if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
      {
        if (outOfBoundsTouchHighlight == null)
        {
          outOfBoundsTouchHighlight = Instantiate(outOfBoundsToughHighlightPrefab);
        }
      }
    }
    
    /// <summary>
    /// Shows the marker only while the pointer is off the map, and changes active state only when
    /// it differs.
    /// </summary>
    protected void UpdateOutOfBoundsHighlightVisibility()
    {
      if (outOfBoundsTouchHighlight.IsNull("outOfBoundsTouchHighlight", "Power"))
      {
        return;
      }
      
      if (MonoSingleton<SelectionHandler>.Instance.UpdatePositionOutOfBounds())
      {

        Vector3 position = GetOutOfBoundsHit(MonoSingleton<TouchPlacementHandler>.Instance.PointerPositionInitialOffset);
        outOfBoundsTouchHighlight.transform.position = position;

        if (!outOfBoundsTouchHighlight.activeInHierarchy)
        {
          outOfBoundsTouchHighlight.SetActive(true);
        }
      }
      else
      {
        if (outOfBoundsTouchHighlight.activeInHierarchy)
        {
          outOfBoundsTouchHighlight.SetActive(false);
        }
      }
    }

    protected void DestroyOutOfBoundsHighlight()
    {
      if (outOfBoundsTouchHighlight != null)
      {
        Destroy(outOfBoundsTouchHighlight);
      }
    }
    
    /// <summary>
    /// The one-slot buffer keeps a single hit on the land layer within 1000 units. X and z are
    /// rounded and y is kept, so (3.6, 1.2, -2.4) becomes (4, 1.2, -2). With no hit it returns
    /// Vector3.zero.
    /// </summary>
    protected Vector3 GetOutOfBoundsHit(Vector2 mousePosition)
    {
      int hits = Physics.RaycastNonAlloc(
        MonoSingleton<CameraController>.Instance.MainCamera.ScreenPointToRay(mousePosition),
        raycastHits,
        1000, 
        (int)LayerMasks.LandDetection);
        
      if (hits > 0)
      {
        var hitGroundPosition = raycastHits[0].point;
        var x = Mathf.RoundToInt(hitGroundPosition.x);
        var z = Mathf.RoundToInt(hitGroundPosition.z);
        hitGroundPosition.x = x;
        hitGroundPosition.z = z;
        return hitGroundPosition;
      }

      return Vector3.zero;
    }
    
    public virtual void DeselectPower()
    {
      
    }

    /// <summary>
    /// Throws, so every power that is asked for highlight tiles must override this.
    /// </summary>
    public virtual HashSet<GameplayTile> GetHighlightTiles()
    {
      throw new NotImplementedException();
    }
    
    /// <summary>
    /// Throws, so every power that is polled must override this.
    /// </summary>
    public virtual void PollInput()
    {
      throw new NotImplementedException();
    }

    public virtual Vector3 GetOutOfBoundsGroundPosition()
    {
      return Vector3.zero;
    }
    
    public virtual int GetCost()
    {
      return cost;
    }

    public virtual void TriggerPowerFunction()
    {

    }

    /// <summary>
    /// Plays the currency tornado from the button toward the arch point, both moved onto the
    /// camera's near plane. It then executes a command with no tile deltas that takes GetCost from
    /// the currency, and returns that command.
    /// </summary>
    public virtual Command PayCost()
    {
      Camera camera = Camera.main;

      if (camera)
      {
        MonoSingleton<ResourceTornadoHandler>.Instance.SendResourceFromCurrencyPointLots(
          camera.ScreenToWorldPoint(this.transform.position) + camera.nearClipPlane * camera.transform.forward,
          camera.ScreenToWorldPoint(resourceTornadoArchPoint.position) + camera.nearClipPlane * camera.transform.forward);
      }
      
      Command c = new Command(new List<Delta>()) { currencyDelta = -GetCost() };
      MonoSingleton<GameController>.Instance.ExecuteCommand(c);
      return c;
    }

    private RaycastHit[] raycastHits = new RaycastHit[1];
    
    private float _highlightTicker = 0f;

    protected virtual void Update()
    {
      // The ticker keeps falling after it goes negative, so the fade starts only once per
      // EnableHighlight.
      if (_highlightTicker >= 0f)
      {
        _highlightTicker -= Time.deltaTime;

        if (_highlightTicker < 0f)
        {
          firstAppearanceHighlight.DOFade(0, 1f);
        }
      }
      
      // This check uses GetCost, so the gate matches the label and the charge.
      _button.interactable = MonoSingleton<GameController>.Instance.GameState.currency >= GetCost();

      if (_isHovering && !MonoSingleton<PauseMenu>.Instance.IsShown)
      {
        // The hover countdown only advances while the mouse moves less than one pixel between
        // frames; moving pauses it without resetting it.
        if (Vector2.Distance(MonoSingleton<ControlsHandler>.Instance.GetMousePosition(), _prevMousePos) < 1f)
        {
          _hoverTime -= Time.deltaTime;
        }

        // Once the countdown is past zero, the popup is positioned every frame, 60 units to the
        // right scaled by the canvas scale's magnitude.
        if (_hoverTime < 0f)
        {
          MonoSingleton<UIHandler>.Instance.hoverPopup.ShowAtPosition(_rectTransform.position + Vector3.right * (60 * MonoSingleton<UIHandler>.Instance.canvasScaler.GetComponent<RectTransform>().localScale.magnitude), popupStringKey);
        }
        
        _prevMousePos = MonoSingleton<ControlsHandler>.Instance.GetMousePosition();
      }

      // An open pause menu counts as a pointer exit on every frame.
      if (MonoSingleton<PauseMenu>.Instance.IsShown)
      {
        OnPointerExit(null);
      }
    }
    
    public override void OnPointerEnter(PointerEventData eventData)
    {
      base.OnPointerEnter(eventData);
      
      if (MonoSingleton<PauseMenu>.Instance.IsShown)
      {
        return;
      }
      
      _isHovering = true;
      
      if (Time.time - _timeSinceLastHovered < 0.25f)
      {
        _hoverTime = 0f;
      }
      else
      {
        _hoverTime = hoverDurationToShowInfo;
      }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
      base.OnPointerExit(eventData);

      // In touch mode the exit cleanup is skipped, so the popup and hover state stay.
      if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
      {
        return;
      }

      OnPointerExitFunctions();
    }

    /// <summary>
    /// A click runs the same path as an exit, so the popup is hidden.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
      OnPointerExit(eventData);
    }

    protected override void OnPointerExitFunctions()
    {
      _isHovering = false;
      MonoSingleton<UIHandler>.Instance.hoverPopup.Hide();
      _timeSinceLastHovered = Time.time;
    }
    
    /// <summary>
    /// Points off the map give null tiles and are dropped, and the set removes duplicates. A null
    /// centre gives an empty list.
    /// </summary>
    protected List<GameplayTile> GetTilesInCircle(int radius, GameplayTile center)
    {
      HashSet<GameplayTile> tilesInRange = new HashSet<GameplayTile>();
      
      if (center == null)
      {
        return tilesInRange.ToList();
      }

      var cartesianPointsInRoom =
        CartesianUtils.GetFilledCircle(radius, new Vector2Int(center.X, center.Z));

      foreach (var point in cartesianPointsInRoom)
      {
        GameplayTile tile = MonoSingleton<MapController>.Instance.GetGameplayTile(point.x, point.y);

        if (tile != null)
        {
          tilesInRange.Add(tile);
        }
      }
      return tilesInRange.ToList();
    }
    
    public void SetReady(bool ready = true)
    {
      _isReady = ready;
    }

    /// <summary>
    /// Holding the place-additional key keeps the power selected but not ready, so the next poll
    /// re-arms it instead of acting at once.
    /// </summary>
    public void DeselectOrContinue()
    {
      if (MonoSingleton<ControlsHandler>.Instance.PlaceAdditionalBuildingKeyHeld())
      {
        _isReady = false;
      }
      else
      {
        MonoSingleton<SelectionHandler>.Instance.DeselectCurrentPower();
      }
    }
    
    public void OnSelect(BaseEventData eventData)
    {
      selectionAnim.SetActive(true);
    }

    public void OnDeselect(BaseEventData eventData)
    {
      // Clearing ready means the next PollInput after reselection only re-arms.
      _isReady = false;
      selectionAnim.SetActive(false);
    }

    public virtual bool ValidTarget()
    {
      return true;
    }
    
  }
}
