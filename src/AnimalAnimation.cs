/*
 * Eases an Animator's speed and turn parameters toward targets each frame and plays random fidget
 * clips while the animal stands still. SetTargetPositionAndSpeed turns a world target into target
 * speed and turn relative to the model's facing. Update moves the current values toward those
 * targets, clamps them and writes them to the animator. It starts a fidget once speed is near
 * zero, no fidget is playing and the scheduled time has passed. Start caches the
 * ViewAnimalIndividual that RefreshFidget queries, so it must run before any fidget.
 */
using Framework;
using UnityEngine;
using UnityEngine.Serialization;

public class AnimalAnimation : MonoBehaviour
{
	public const int FidgetMaxCount = 9;
	
	// EXPOSED
	[SerializeField] public Animator animator;
	[SerializeField] public Transform model;
	[SerializeField] public AnimationClip walkForward;
	[SerializeField] public AnimationClip walkLeft;
	[SerializeField] public AnimationClip walkRight;
	[SerializeField] public AnimationClip idle;
	/// <summary>
	/// A random index into this array is sent as the animator's variant integer, and the chosen
	/// clip's length sets how long the fidget counts as running.
	/// </summary>
	[SerializeField] [FormerlySerializedAs("idles")] public AnimationClip[] fidgets;

	// EXPOSED STATE FOR DEBUGGING
	[SerializeField] private float _targetSpeed;
	[SerializeField] private float _currentSpeed;
	[SerializeField] private float _targetTurn;
	[SerializeField] private float _currentTurn;
	
	// RUNTIME ONLY
	private bool waiting;
	private Coroutine fidgetTimerCoroutine;
	private Vector3 targetPosition;
	private Vector3 _cross;
	private float _dot;
	private View.ViewAnimalIndividual _viewAnimalIndividual;
	
	// FIDGET STATE
	private float _lastFidgetTime;
	private float _currentFidgetLength;
	private float _nextFidgetTime;
	
	// PARAMETER HASHES
	public static int SpeedHash = Animator.StringToHash("speed");
	public static int TurnHash = Animator.StringToHash("turn");
	public static int VariantHash = Animator.StringToHash("variant");
	public static int FidgetHash = Animator.StringToHash("fidget");
	[SerializeField] public FloatRange fidgetWaitTime = new FloatRange(0.1f, 2f);


	public void Start()
	{
		_viewAnimalIndividual = GetComponent<View.ViewAnimalIndividual>();

		waiting = false;
		_currentSpeed = 0f;
		_currentTurn = 0f;
		_lastFidgetTime = -1f;
		_currentFidgetLength = 0f;
		_nextFidgetTime = 0f;
	}

	private void Update()
	{
		var dt = Time.deltaTime;
		
		// SPEED
		if (_currentSpeed < _targetSpeed)
		{
			// Rises at 10 per second but falls at 1 per second, so going from 0 to 1 takes 0.1 s
			// while coming back down takes a full second.
			_currentSpeed += dt * 10f;
		}
		else
		{
			_currentSpeed -= dt * 1f;
		}
		_currentSpeed = Mathf.Clamp(_currentSpeed, 0f, 1f);
		animator.SetFloat(SpeedHash, _currentSpeed);
        
		// TURN
		if (_currentTurn < _targetTurn)
		{
			_currentTurn += dt * 10f;
		}
		else
		{
			_currentTurn -= dt * 1f;
		}
		_currentTurn = Mathf.Clamp(_currentTurn, -1f, 1f);
		animator.SetFloat(TurnHash, _currentTurn);
        
        // Any motion clears the fidget schedule, so the zero _nextFidgetTime lets a fidget start
        // on the first still frame.
        if (_currentSpeed < 0.005f)
        {
	        if (_nextFidgetTime <= Time.time && !IsFidgetRunning())
	        {
		        RefreshFidget();
	        }
        }
        else
        {
	        _lastFidgetTime = -1f;
	        _nextFidgetTime = 0f;
        }
	}
	

	public void SetTargetPositionAndSpeed(Vector3 targetPosition, float moveSpeedProportion)
	{
		this.targetPosition = targetPosition;
		
		var attractorDir = (this.targetPosition - transform.position).normalized;

		var forward = model.transform.TransformDirection(Vector3.forward);
		var cross = Vector3.Cross(attractorDir.normalized, forward.normalized);
		_cross = cross;
		_dot = Vector3.Dot(attractorDir.normalized, forward.normalized);

		var clampSpeedProportion = Mathf.Clamp01(moveSpeedProportion);
		// cross.y is the sine of the horizontal angle between the target direction and the facing,
		// negated here for the turn value; when the target is behind (dot below zero), the turn is
		// forced to a full step toward that side.
		var clampedCross = Mathf.Clamp(cross.y, -1, 1) * -1;
		if (_dot < 0f)
		{
			clampedCross = -1f * Mathf.Sign(_cross.y);
		}
		
		// Targets overshoot the clamped range: a speed proportion of 0.5 gives 1.5 and a turn of
		// 0.2 gives 2, and Update caps both at 1.
		SetTargetSpeed(clampSpeedProportion * 3f);
		SetTargetTurn(clampedCross * 10f);
	}

	public void SetTargetSpeed(float value)
	{
		_targetSpeed = value;
	}

	private void SetTargetTurn(float value)
	{
		_targetTurn = value;
	}

	public void RefreshFidget()
	{
		if (fidgets.Length == 0)
		{
			return;
		}

		if (_viewAnimalIndividual.HasPendingDestination())
		{
			return;
		}
		
		var randomIndex = Random.Range(0, fidgets.Length);
		animator.SetInteger(VariantHash, randomIndex);
		animator.SetTrigger(FidgetHash);
		_lastFidgetTime = Time.time;
		_currentFidgetLength = fidgets[randomIndex].length;
		// Example: a 1.5 s clip started at time 10 with a random wait of 0.5 schedules the next
		// fidget at 12.
		_nextFidgetTime = _lastFidgetTime + _currentFidgetLength + fidgetWaitTime.ChooseRandom();
	}

	public bool IsFidgetRunning()
	{
		return _lastFidgetTime >= 0 && _currentFidgetLength > 0f && Time.time < _lastFidgetTime + _currentFidgetLength;
	}
	
	public void Validate()
	{
		
	}
}
