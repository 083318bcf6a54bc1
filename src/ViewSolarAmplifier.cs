/*
 * Animates a solar amplifier building: it does nothing while placing, spins its reflector and lens
 * holders while idle, and on a target request runs a sequence that aims, fires two beams and sets
 * the tile burning. TargetPosition stores the target and switches to Targeting, and Update then
 * starts the coroutine once. The coroutine returns the state to Idle when it finishes. Ignition
 * executes a GameController command that carries the StartFire ability's negated cost.
 */
using System.Collections;
using Controller;
using Framework;
using Model.Abilities;
using SoundManager;
using UnityEngine;
using View.Buildings;
using View.Tiles.Gameplay;
using Data;
using Model;
using Utils;

public class ViewSolarAmplifier : MonoBehaviour
{
    enum State { Placing, Idle, Targeting }
    
    [SerializeField] private Transform reflectorHolder;
    [SerializeField] private Transform reflector;
    [SerializeField] private Transform lensHolder;
    [SerializeField] private Transform lens;
    [SerializeField] private float reflectorSpeed;
    [SerializeField] private float lensSpeed;

    [SerializeField] private ParticleSystem BaseLight;
    [SerializeField] private ParticleSystem SecondLight;
    [SerializeField] private LineRenderer Beam1;
    [SerializeField] private LineRenderer Beam2;
    

    private GameplayTile _targetTile;
    private ViewBuilding _viewBuilding;
    
    private State _state;
    
    private Vector3 _target;
    private Coroutine _targetRoutine;
    
    private void Start()
    {
        _viewBuilding = GetComponent<ViewBuilding>();
        // Placing has no per-frame behavior; only a finished targeting sequence moves the state to
        // Idle.
        _state = State.Placing;
    }

    private void Update()
    {
        switch (_state)
        {
            case State.Idle: IdleUpdate(); break;
            case State.Targeting: TargetingUpdate(); break;
        }
        
    }

    private void IdleUpdate()
    {
        reflectorHolder.Rotate(Vector3.up, Time.deltaTime * reflectorSpeed);
        lensHolder.Rotate(Vector3.up, Time.deltaTime * lensSpeed);

    }

    private void TargetingUpdate()
    {
        // Starts the sequence only when none is running; the field is cleared at the end of the
        // sequence.
        _targetRoutine ??= StartCoroutine(TargetRoutine());
    }

    public void TargetPosition(Vector3 worldPos, GameplayTile targetTile)
    {
        // The coroutine reads these fields later, so a call mid-sequence changes the second beam's
        // end point and the burned tile without re-aiming.
        _target = worldPos;
        _state = State.Targeting;
        _targetTile = targetTile;
    }

    private IEnumerator TargetRoutine()
    {
        // Target flattened to the amplifier's height, so the holders turn only horizontally.
        var targetYpos = _target.WithY(transform.position.y);
        
        var targetDirection = (targetYpos - transform.position).normalized;
        
        var rStart = reflectorHolder.forward;
        var lStart = lensHolder.forward;

        ScriptableObjectSingleton<AudioHolder>.Instance.solarAmpStartFire.Play(this.transform.position);

        var t = 0f;
        while (t <= 1)
        {
            var value = Easing.Ease(0, 1, t, EasingType.InOutCubic);
            
            reflectorHolder.LookAt(reflectorHolder.position + Vector3.Slerp(rStart, targetDirection, value));
            lensHolder.LookAt(lensHolder.position + Vector3.Slerp(lStart, targetDirection, value));
            
            // t grows by 1.5 per second, so the eased turn lasts about 0.67 seconds.
            t += Time.deltaTime * 1.5f;
            yield return null;
        }

        // Timeline after the turn: 0.5 s, first beam, 0.5 s, second beam and ignition, 1 s, beams
        // hidden, 0.5 s, Idle.
        BaseLight.Play();
        
        yield return new WaitForSeconds(0.5f);
        
        Beam1.gameObject.SetActive(true);
        Beam1.SetPosition(0, reflector.position);
        Beam1.SetPosition(1, lens.position);
        
        SecondLight.Play();
        yield return new WaitForSeconds(0.5f);
        
        Beam2.gameObject.SetActive(true);
        Beam2.SetPosition(0, lens.position);
        Beam2.SetPosition(1, _target);
        
        // Cost of a StartFire ability created for this building, negated so the command subtracts
        // it.
        var currencyDelta = -AbilityFactory.CreateAbility(Power.StartFire, _viewBuilding).Data.Cost;
        StartFireAtTargetTile(currencyDelta);
        yield return new WaitForSeconds(1);

        Beam1.gameObject.SetActive(false);
        Beam2.gameObject.SetActive(false);
        
        yield return new WaitForSeconds(0.5f);

        _state = State.Idle;
        _targetRoutine = null;
        
    }
    
    public void StartFireAtTargetTile(int currencyDelta)
    {
        // One Delta for the target tile, wrapped in a player command and executed before the tile
        // starts burning and is synced by its X and Z.
        var delta = new Model.Commands.Delta(_targetTile.UnderlyingTile, _targetTile.type);
        var deltas = new System.Collections.Generic.List<Model.Commands.Delta> { delta };
        var command = new Model.Commands.Command(deltas) {isPlayerCommand = true, currencyDelta = currencyDelta};
        
        MonoSingleton<GameController>.Instance.ExecuteCommand(command);
        _targetTile.burnable.StartBurning();
        MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(new Vector2Int(_targetTile.X, _targetTile.Z));
        MonoSingleton<View.Handlers.UIHandler>.Instance.undoButton.Show();
    }
    
}
