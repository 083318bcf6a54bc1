/*
 * Drives a flying recycler drone as a per-frame state machine. Start records the home tile below
 * it, registers it with GameController and begins Launching: propellers spin up, a tween lifts it
 * to flying height, and it then idles, bobbing, until it finds the nearest recycling beacon. It
 * flies there, and on arrival a DOTween sequence either recycles around the beacon or lowers a
 * seedbox magnet for a pickup. Both sequences end with SetTargetHome, which flies it back to idle
 * at home. Outside code can redirect it with SetTarget and arm the pickup with EnableSeedbox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using DG.Tweening;
using Framework;
using Model;
using Model.Buildings;
using Model.Buildings.Tier3;
using Model.Commands;
using Model.Helpers;
using SoundManager;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using View.Buildings;
using View.Buildings.Tier3;
using View.Handlers;
using View.Tiles.Gameplay;
using View.UiHelpers;

namespace Lib.Recyclers
{
  public class AirRecycler : MonoBehaviour
  {
    /// <summary>
    /// Seconds spent launching; only RunLaunching advances it.
    /// </summary>
    private float _launchTimer;

    [FormerlySerializedAs("propSpinSpeed")]
    [SerializeField]
    private float propMaxSpinSpeed = 1f;

    [SerializeField]
    public float flyingHeight = 5f;

    [SerializeField]
    private float launchTotalDuration = 10f;

    [FormerlySerializedAs("moveSpeed")]
    [SerializeField]
    private float maxMoveSpeed = 10f;

    [SerializeField]
    private float acceleration = 5f;

    [SerializeField]
    private float rotateSpeed = 5f;

    [SerializeField]
    private List<Transform> propellers;

    /// <summary>
    /// Serialized so it shows in the inspector; Start resets it to Launching.
    /// </summary>
    [SerializeField]
    private State state;

    private float _idleTimer;

    private GameplayTile _homeTile;
    public GameplayTile HomeTile => _homeTile;

    /// <summary>
    /// Compares ground positions only, within 0.1 units; false when there is no home tile.
    /// </summary>
    public bool IsAtHome => _homeTile && Vector3.Distance(_homeTile.GetSurfacePosition().WithY(0),
                                              transform.position.WithY(0)) < 0.1f;

    /// <summary>
    /// Stays null until the launch passes halfway, so the rise tween is created once rather than
    /// every frame.
    /// </summary>
    private Sequence _launchTween;

    [SerializeField]
    private GameObject seedbox;
    [SerializeField]
    private LineRenderer seedboxCable;
    [SerializeField]
    private GameObject seedboxMagnet;
    [SerializeField]
    private GameObject seedboxBox;
    [SerializeField]
    private Animation anim;

    void Start()
    {
      _homeTile = MapController.Instance.GetGameplayTile(transform.position.x, transform.position.z);
      state = State.Launching;
      GameController.Instance.airRecycler = this;
      ProgressionInterfaceHandler.Instance.ShowRecyclingSpeedPanel();
    }

    void Update()
    {
      if (state == State.Launching)
        RunLaunching();

      else if (state == State.Idling)
        RunIdling();

      else if (state == State.MovingToTarget)
        RunMovingToTarget();

      else if (state == State.Recycling)
        RunRecycling();

      // The cable is redrawn in every state while the seedbox is shown.
      if (seedbox.activeInHierarchy)
      {
        RunSeedboxLogic();
      }
    }

    private void RunLaunching()
    {
      _launchTimer += Time.deltaTime;

      var normalized = _launchTimer / launchTotalDuration;

      for (int i = 0; i < propellers.Count; i++)
      {
        var prop = propellers[i];
        // Ramps to full spin by the halfway point: with a 10 s launch, at 2.5 s normalized is 0.25
        // and the spin factor 0.5.
        var spinSpeed = Mathf.Min(normalized * 2, 1);
        // Even-indexed propellers turn one way, odd ones the other.
        prop.Rotate(i % 2 == 0 ? Vector3.up : Vector3.down, spinSpeed * propMaxSpinSpeed * Time.deltaTime);
      }

      if (normalized > 0.5f && _launchTween == null)
      {
        _launchTween = DOTween.Sequence();
        // The rise takes half the launch time, so starting at the halfway mark it ends close to
        // when launching does.
        _launchTween.Append(transform.DOMoveY(flyingHeight, launchTotalDuration / 2f).SetEase(Ease.InOutCubic));
        _launchTween.Play();
      }
      
      if (normalized >= 1)
      {
        _idleTimer = 0;
        state = State.Idling;
      }
    }

    private void RunIdling()
    {
      _idleTimer += Time.deltaTime;

      RotatePropellers();

      // Bobs 0.06 units around flying height, one cycle every π seconds.
      transform.SetY(flyingHeight + Mathf.Sin(_idleTimer * 2f) * 0.06f);

      // Searches on every idle frame; with no beacon on the map it simply keeps idling.
      TryToFindTarget();
    }

    private void RunMovingToTarget()
    {
      if (_target == _homeTile)
      {
        // While heading home it keeps searching, so a beacon that appears redirects it.
        TryToFindTarget();
      }

      var targetPos = _target.GetSurfacePosition().WithY(0);

      var myPos = transform.position.WithY(0);
      var targetRotation = Quaternion.LookRotation((targetPos - myPos).normalized);

      // The drone moves along its forward axis while turning, so it arcs toward the target rather
      // than going straight.
      transform.rotation =
        Quaternion.Slerp(transform.rotation, targetRotation,
          Time.deltaTime * rotateSpeed * TimeControl.RecyclingSpeedMultiplier);

      UnityEngine.Debug.DrawLine(transform.position, transform.position + transform.forward,
        Color.magenta);

      var distanceLeft = Vector3.Distance(targetPos, myPos);

      if (distanceLeft < 3f)
      {
        // v²/(2d) is the steady deceleration that stops in exactly d: at speed 10 with 2 units
        // left it is 25 units/s².
        var decceleration = _moveSpeed * _moveSpeed / (2f * distanceLeft);

        _moveSpeed -= decceleration * Time.deltaTime;

        // The 0.1 floor keeps it creeping until it is within the 0.1 arrival distance.
        _moveSpeed = Mathf.Max(_moveSpeed, 0.1f);
      }
      else
      {
        _moveSpeed += Time.deltaTime * acceleration;
        // With acceleration 5 and a top speed of 10 it reaches full speed after 2 seconds.
        _moveSpeed = Mathf.Min(_moveSpeed, maxMoveSpeed);
      }

      // The recycling speed multiplier scales movement and turning but not the speed changes
      // above.
      transform.position += transform.forward * (Time.deltaTime * _moveSpeed * TimeControl.RecyclingSpeedMultiplier);

      RotatePropellers();

      if (distanceLeft < 0.1f)
      {
        if (_target == _homeTile)
        {
          _target = null;
          state = State.Idling;
        }
        else
        {
          // State changes first so Update only spins the propellers while the tween runs.
          state = State.Recycling;
          RunArrivedAtTargetSequence();
        }
      }
    }

    private void RunRecycling()
    {
      RotatePropellers();
    }

    private void RunSeedboxLogic()
    {
      seedboxCable.positionCount = 2;

      seedboxCable.SetPosition(0, transform.position);
      seedboxCable.SetPosition(1, seedboxMagnet.transform.position);
    }

    public void EnableSeedbox(ViewSeedStore seedStore)
    {
      seedbox.gameObject.SetActive(true);

      seedboxBox.gameObject.SetActive(true);

      // Seed store updates stay paused until the pickup callback turns them back on.
      seedStore.canUpdate = false;

      _targetSeedStore = seedStore;
    }

    private ViewSeedStore _targetSeedStore;

    private void RunArrivedAtTargetSequence()
    {
      var recyclingSequence = DOTween.Sequence();

      var vb = MapController.Instance.GetViewBuildingAt(_target);
      // Beacon path: descend to just above the power cable point, recycle, wait 3 s, climb back
      // and head home, 5 s of tweens in all.
      if (vb && (vb.type.IsMonorailNode() || vb.type == Model.Type.StandaloneRecyclingBeacon))
      {
        recyclingSequence.Append(transform
          .DOMoveY(vb.powerCablePoint.position.y + 0.5f, 1f)
          .SetEase(Ease.InOutCubic));
        recyclingSequence.AppendCallback(() =>
        {
          RecycleAtTargetPoint(vb);
        });
        recyclingSequence.AppendInterval(3f);
        recyclingSequence.Append(transform
          .DOMoveY(flyingHeight, 1f)
          .SetEase(Ease.InOutCubic));
        recyclingSequence.AppendCallback(() => SetTargetHome());
      }
      else //else PickupInsteadOfRecycle
      {
        // Pickup path: the magnet drops to the tile over 2 s, the box hides and the seed store is
        // released, then after 1 s the magnet returns to this starting point.
        var initialMagnetPosition = seedboxMagnet.transform.position;
        
        recyclingSequence.Append(seedboxMagnet.transform
          .DOMove(_target.GetSurfacePosition(), 2f)
          .SetEase(Ease.InOutSine));
        recyclingSequence.AppendCallback(() =>
        {
          seedboxBox.SetActive(false);
          if (_targetSeedStore)
          {
            _targetSeedStore.canUpdate = true;
            _targetSeedStore = null;
          }
        });
        recyclingSequence.AppendInterval(1f);
        recyclingSequence.Append(seedboxMagnet.transform
          .DOMove(initialMagnetPosition, 2f)
          .SetEase(Ease.InOutSine));
        recyclingSequence.AppendCallback(() => SetTargetHome());
      }
      
      recyclingSequence.Play();
    }

    void TryToFindTarget()
    {
      // OrderBy runs lazily inside the foreach; the first match is the nearest qualifying building
      // by 3D distance.
      IOrderedEnumerable<ViewBuilding>
        sortedBuildings = MapController.Instance.Buildings.OrderBy(building =>
          Vector3.Distance(transform.position, building.transform.position));

      foreach (var vb in sortedBuildings)
      {
        // A pylon counts only when a recycling beacon sits at its coordinates.
        if ((vb.type == Model.Type.MonorailPylon &&
             RecyclingBeacon.HasRecyclingBeaconAtCoords(vb.X, vb.Z)) ||
            vb.type == Model.Type.StandaloneRecyclingBeacon)
        {
          _target = MapController.Instance.GetGameplayTile(vb.X, vb.Z);
          // Speed resets so the drone accelerates from rest toward each new target.
          _moveSpeed = 0;
          state = State.MovingToTarget;
          break;
        }
      }
    }

    public void SetTarget(GameplayTile target)
    {
      _target = target;
      state = State.MovingToTarget;
      _moveSpeed = 0;
    }

    public void SetTargetHome()
    {
      _target = _homeTile;
      state = State.MovingToTarget;
      _moveSpeed = 0;
      // Hides the seedbox as the drone turns for home.
      seedbox.gameObject.SetActive(false);
    }

    void RotatePropellers()
    {
      for (int i = 0; i < propellers.Count; i++)
      {
        var prop = propellers[i];
        prop.Rotate(i % 2 == 0 ? Vector3.up : Vector3.down, propMaxSpinSpeed * Time.deltaTime);
      }
    }

    void RecycleAtTargetPoint(ViewBuilding endingPylon)
    {
      // Uses the standalone beacon's range, and takes the heliocages and radiation cleansers its preview marks too.
      // Infrastructure types are not recyclable, so they stay.
      var t = MapController.Instance.MapState.GetTile(endingPylon.X, endingPylon.Z);

      // The radius comes from a freshly built standalone beacon's Range, and the two listed types
      // are passed as extra types.
      var deltas = RecyclingHelper
        .GetRecyclingDeltasInCircle(
          radius: BuildingFactory.CreateBuilding(Model.Type.StandaloneRecyclingBeacon).Range, t, out var _,
          Model.Type.Heliocage, Model.Type.RadiationCleanser);

      var command = new Command(deltas);

      // Item1 is the money and Item2 the recycled buildings, as used below.
      var moneyAwarded = RecyclingHelper.FinishRecycling(command);

      GameController.Instance.ExecuteCommand(command);
      anim.Play();
      foreach (var recycledBuilding in moneyAwarded.Item2)
      {
        var sourceTile = MapController.Instance.GetGameplayTile(recycledBuilding.x, recycledBuilding.z);
        ResourceTornadoHandler.Instance.SendResourcesFromAtoB(sourceTile.transform.position,
          transform.position, 0, false);
        MapSyncController.Instance.ManuallySyncBuildingTiles(recycledBuilding, false);
        // Poof size is the larger footprint side: a 2×3 building gives 3.
        var maxRecycledFootprint = Mathf.Max(recycledBuilding.Footprint.x, recycledBuilding.Footprint.y);
        ParticleEffectsHandler.Instance.PlayBuildingRecyclePoof(sourceTile.transform.position,
          size: maxRecycledFootprint);
        ScriptableObjectSingleton<AudioHolder>.Instance.generalRecycle.Play();
      }

      // The money is paid out later, together with a range 1 clear of the beacon, after 2.5 seconds.
      StartCoroutine(ResourceTornadoDelayed(t, moneyAwarded.Item1));
    }

    System.Collections.IEnumerator ResourceTornadoDelayed(Model.Tile t, int moneyAmount)
    {
      // The position is captured before waiting, so the effects use where the drone stood when
      // recycling.
      var position = transform.position;

      yield return new WaitForSeconds(2.5f);

      // Radius 1 around the same tile, this time passing the standalone beacon type.
      var deltas = RecyclingHelper
        .GetRecyclingDeltasInCircle(
          radius: 1, t, out var _, Model.Type.StandaloneRecyclingBeacon);

      var command = new Command(deltas)
      {
        currencyDelta = moneyAmount
      };

      GameController.Instance.ExecuteCommand(command);
      InterfaceController.Instance.UpdateInterfaceWithCommand(command, forceUpdate: true);

      ParticleEffectsHandler.Instance.PlayBuildingRecyclePoof(position, size: 1);
      
      MapSyncController.Instance.ManuallySyncTile(new Vector2Int(t.x, t.z), false);

      // A short pause before the resources fly back to the currency point.
      yield return new WaitForSeconds(0.3f);

      ResourceTornadoHandler.Instance.SendResourceBackToCurrencyPointLots(position, position.PlusY(5f));
    }

    private GameplayTile _target;

    private float _moveSpeed;

    /// <summary>
    /// Serializable so the state field can show in the inspector.
    /// </summary>
    [Serializable]
    private enum State
    {
      Launching,
      Idling,
      MovingToTarget,
      Recycling
    }
  }
}
