/*
 * Flies one drone of the flock that DroneController spawns. Each Update runs Think, which either
 * continues a spark run or starts one when the cooldown has passed and a per-frame chance roll
 * succeeds. A spark run means hovering beside a reserved interest point and firing short laser
 * shots at it. Otherwise the drone flies with boid-style steering. That steering blends separation
 * from visible neighbours with the pull toward the interest point, lets a bounds or ground
 * correction replace it, and swaps in a sphere-cast escape direction when an obstacle lies ahead.
 * Initialize must run before the first Update, since Update relies on the controller, cached
 * transform and origin it sets.
 */
using System;
using Framework;
using UnityEngine;
using Random = UnityEngine.Random;

public class Drone : MonoBehaviour
{
    private DroneController _controller;
    /// <summary>
    /// Damping state carried between frames by Vector3.SmoothDamp in CalculateMoveVector; resetting
    /// it would make the heading jump.
    /// </summary>
    private Vector3 _velocity;

    [SerializeField] private float _moveSpeed = 4.0f;
    /// <summary>
    /// Rough time in seconds SmoothDamp takes to bring the heading to the desired direction; larger
    /// values give wider, slower turns.
    /// </summary>
    [SerializeField] private float _smoothDamp = 1.0f;

    /// <summary>
    /// Angle in degrees from forward within which neighbours count for separation; 90 covers
    /// everything in front of the drone.
    /// </summary>
    [Header("BOID SETTINGS")] 
    [SerializeField] private float _visionAngle = 90;

    [Header("Collision")]
    [SerializeField] private LayerMask _collisionMask;

    [Header("Separation")] 
    [SerializeField] private float _separationDistance = 1.0f;
    [SerializeField] private float _separationWeight = 1.0f;
    
    [Header("Target")]
    [SerializeField] private float _targetWeight = 1.0f;

    /// <summary>
    /// Shape of the obstacle sphere cast: radius of the swept sphere, how far ahead it probes, and
    /// how much the found escape direction outweighs the unit-length steering it is added to.
    /// </summary>
    [SerializeField] private float _collisionRadius = 1.00f;
    [SerializeField] private float _collisionDistance = 10.0f;
    [SerializeField] private float _collisionAvoidWeight = 4.0f;
    
    [Header("Bounds")]
    [SerializeField] private float _boundsAvoidWeight = 1.0f;
    
    private Transform _transform;
    private Vector3 _moveVector;
    /// <summary>
    /// Bounds centre, copied by value from the controller's position in Initialize.
    /// </summary>
    private Vector3 _origin;

    /// <summary>
    /// Rolled once per frame after the cooldown; at 60 fps a 0.025 chance takes about 40 frames,
    /// roughly 0.67 s, on average.
    /// </summary>
    private float _sparkChance = 0.025f;
    /// <summary>
    /// Distance along the interest point's forward axis where the drone hovers; SparkState and
    /// CalculateTargetVector use the same offset point.
    /// </summary>
    [SerializeField] private float _sparkOffset = 1.0f;
    /// <summary>
    /// Each range is rerolled with ChooseRandom and read through ChosenValue: total length of a
    /// spark run, gap between shots, and wait before the next attempt.
    /// </summary>
    [SerializeField] private FloatRange _totalSparkTime = new FloatRange(3f, 5f);
    [SerializeField] private FloatRange _sparkTime = new FloatRange(0.25f, 0.5f);
    [SerializeField] private FloatRange _sparkCooldown = new FloatRange(2f, 4f);
    [Header("SPARK")] 
    private Transform _interestPoint;
    private bool _isSparking;
    private bool _hasStartedSparking;
    private float _lastSparkTime;
    private float _sparkStartTime;
    
    private float _curLaserSparkTime;
    
    /// <summary>
    /// True whenever no spark run is in progress; SparkState clears it on arrival and ActuallySpark
    /// sets it once the total spark time has run out.
    /// </summary>
    private bool _doneSparking = true;
    /// <summary>
    /// Set within 1.5 units of the hover point; it turns off collision avoidance so the drone is
    /// not steered away from surfaces near the point, and stays set until EndSparking.
    /// </summary>
    private bool _isTryingToSpark;
    
    private bool _isDespawning;
    
    [Header("Effects")]
    [SerializeField] private Laser _laser;
    [SerializeField] private ParticleSystem _laserSparks;
    [SerializeField] private Transform _laserMuzzle;
    [SerializeField] private Transform _thrusters;
    
    #region Init

    /// <summary>
    /// Caches the controller and transform, fixes the bounds origin, and rolls the first run length
    /// and cooldown.
    /// </summary>
    public void Initialize(DroneController controller)
    {
        _controller = controller;
        _transform = transform;
        
        _origin = _controller.transform.position;

        _totalSparkTime.ChooseRandom();
        _sparkCooldown.ChooseRandom();
    }

    #endregion Init

    #region Core

    private void Update()
    {
        Think();
        // Keeps the thrusters' forward axis on world up, with the drone's own up as roll
        // reference, however the body tilts.
        _thrusters.rotation = Quaternion.LookRotation(Vector3.up, transform.up);
    }

    private void Think()
    {
        // While sparking, this branch handles the whole frame; normal flight then happens only
        // through SparkState's own Fly call.
        if (_isSparking)
        {
            SparkState();
            return;
        }
        // _lastSparkTime starts at 0, so the first attempt waits the first chosen cooldown from
        // game start (2 to 4 s by default) plus the chance roll.
        if(Time.time > _lastSparkTime + _sparkCooldown.ChosenValue && Random.Range(0.0f, 1.0f) < _sparkChance)
        {
            _isSparking = true;
            // ReserveInterestPoint returns null when the pool is empty; the next SparkState frame
            // then ends sparking at once and restarts the cooldown.
            _interestPoint = _controller.InterestPoints.ReserveInterestPoint();
            return;
        }
        Fly(); 
    }

    public void Despawn()
    {
        gameObject.SmartDestroy();
    }
    #endregion Core

    #region Movement

    private void Fly()
    {
        if (_isDespawning)
        {
            _moveVector = Vector3.down;
            _transform.position += _moveVector.normalized * _moveSpeed * Time.deltaTime;
            // Lerp clamps its factor to 1, so deltaTime*100 snaps the rotation to the move
            // direction for any frame of 0.01 s or longer; at 60 fps the factor is about 1.67.
            _transform.rotation = Quaternion.Lerp(_transform.rotation, Quaternion.LookRotation(_moveVector.normalized), Time.deltaTime *100f);
            return;
        }
        // The vector is normalized before scaling, so speed stays _moveSpeed units per second
        // whatever the steering weights.
        _moveVector = CalculateMoveVector();
        _transform.position += _moveVector.normalized  * _moveSpeed * Time.deltaTime;
        _transform.rotation = Quaternion.Lerp(_transform.rotation, Quaternion.LookRotation(_moveVector.normalized), Time.deltaTime * 100f);
    }

    #endregion Movement

    #region Spark

    private void SparkState()
    {
        // A point that was never reserved or has since been destroyed (Unity objects then compare
        // equal to null) ends sparking here.
        if (_interestPoint == null)
        {
            EndSparking();
            return;
        }
        // Hover point: for example, a point at (0,0,0) facing +Z with offset 1 gives (0,0,1).
        Vector3 modifiedInterest = _interestPoint.position + _interestPoint.forward * _sparkOffset;
        Vector3 moveVector = modifiedInterest - _transform.position;
        float distance = moveVector.magnitude;
        if (distance < 1.5f)
        {
            _isTryingToSpark = true;
        }

        // Inside 0.15 units the drone stops moving and only turns and fires; drifting out again
        // sends it back through Fly.
        if (distance < 0.15f)
        {
            // First arrival only: starts the clock for the run and rolls the delay before the
            // first shot, 0.25 to 0.5 s by default.
            if (!_hasStartedSparking)
            {
                _doneSparking = false;
                _hasStartedSparking = true;
                _sparkTime.ChooseRandom();
                _curLaserSparkTime = _sparkTime.ChosenValue;
                _sparkStartTime = Time.time;
            }
            
            // Set position and play spark
            if (_hasStartedSparking)
            {
                // ActuallySpark sets this when the total spark time is used up; the run then ends
                // on the following frame.
                if (_doneSparking)
                {
                    EndSparking();
                    return ;
                }
                
                // Aims at the point itself rather than the hover point, so from the hover spot the
                // drone looks back along the point's forward axis.
                var targetDir = (_interestPoint.position - _transform.position).normalized;
                
                // Turn factor deltaTime/0.15 is about 0.11 per frame at 60 fps and reaches 1, a
                // snap, only for frames of 0.15 s or longer.
                _transform.rotation = Quaternion.Lerp(_transform.rotation, Quaternion.LookRotation(targetDir), Time.deltaTime / 0.15f);

                // Check that we have hit the target and shoot
                if (!_doneSparking && Vector3.Angle(_transform.forward, targetDir) < 5.00f)
                {
                    // Shooting waits until the drone faces within 5 degrees of the point, so the
                    // shot countdown does not advance while it turns.
                    ActuallySpark(targetDir);
                    return;
                }
            }
            return;
        }
        
        // Too far, fly to target
        Fly();
    }

    private void EndSparking()
    {
        // Returns the point to the pool, resets the spark flags, and restarts the cooldown from
        // now with a fresh cooldown and run length.
        _doneSparking = true;
        _totalSparkTime.ChooseRandom();
        if (_interestPoint != null)
        {
            _controller.InterestPoints.ReleaseInterestPoint(_interestPoint);
        }
        _interestPoint = null;
        _isSparking = false;
        _hasStartedSparking = false;
        _lastSparkTime = Time.time;
        _sparkCooldown.ChooseRandom();
        _isTryingToSpark = false;
    }

    private void ActuallySpark(Vector3 sparkDir)
    {
        if (_interestPoint == null)
        {
            EndSparking();
            return;
        }
        // Shot countdown: with 0.3 s chosen, about 18 frames at 60 fps pass before the laser
        // fires, then a new gap is rolled.
        _curLaserSparkTime -= Time.deltaTime;
        if (_curLaserSparkTime <= 0)
        {
            _sparkTime.ChooseRandom();
            _curLaserSparkTime = _sparkTime.ChosenValue;
            _laser.Shoot(_laserMuzzle.position, _interestPoint.position);
            SpawnLaserSpark();
        }

        // Run length is measured from arrival, not from the first shot, so time spent turning to
        // aim also counts.
        if (Time.time > _totalSparkTime.ChosenValue + _sparkStartTime)
        {
            _doneSparking = true;
        }
    }

    private void SpawnLaserSpark()
    {
        if (_doneSparking)
        {
            return;
        }
        if(_interestPoint == null)
        {
            EndSparking();
            return;
        }
        // The impact effect faces along the point's forward axis, back toward the hovering drone.
        Instantiate(_laserSparks, _interestPoint.position, Quaternion.LookRotation(_interestPoint.forward));
    }
    #endregion Spark

    #region Behaviour

    // VISIBILITY CHECK
    private bool IsVisible(Vector3 position)
    {
        // Vector3.Angle gives 0 to 180 degrees, so 180 would accept every direction.
        return (Vector3.Angle(_transform.forward, (position - _transform.position)) <= _visionAngle);
    }
    
    // DIRECTION
    private Vector3 CalculateMoveVector()
    {
        // Priority, lowest to highest: weighted separation plus target, then a bounds correction
        // replacing both, then collision avoidance replacing everything unless the drone is
        // closing in to spark.
        var separationVector = CalculateSeparationVector() * _separationWeight;
        var targetVector = CalculateTargetVector() * _targetWeight;
        
        var finalVector = separationVector + targetVector;
        
        Vector3 boundsVector = CalculateBoundsVector() * _boundsAvoidWeight;
        if (boundsVector.magnitude > 0.0f)
        {
            finalVector = boundsVector;
        }

        if(!_isTryingToSpark && IsHeadingForCollision())
        {
            // The escape direction times _collisionAvoidWeight (4 by default) outweighs the
            // unit-length steering it is added to.
            finalVector = (targetVector + separationVector).normalized + GetCollisionAvoidDir() * _collisionAvoidWeight;
        }
        
        // Moves the heading partway from current forward toward finalVector, with _velocity
        // keeping the damping state between frames.
        return Vector3.SmoothDamp(_transform.forward, finalVector, ref _velocity, _smoothDamp);
    }
    
    // SEPARATION
    private Vector3 CalculateSeparationVector()
    {
        var separationVector = Vector3.zero;

        if (_controller.Drones.Count == 0)
        {
            return separationVector;
        }
        
        var neighbours = 0;

        // The list includes this drone too; its zero offset adds nothing to the sum.
        foreach (var drone in _controller.Drones)
        {
            if ((drone._transform.position - _transform.position).sqrMagnitude < _separationDistance * _separationDistance && IsVisible(drone._transform.position))
            {
                neighbours++;
                // Each close, visible neighbour pushes away from itself: one at +0.5 on x, within
                // the default 1.0, adds (-0.5,0,0).
                separationVector += (_transform.position - drone._transform.position);
            }
        }

        // Only the direction survives normalizing, so the strength of the push comes from
        // _separationWeight alone.
        separationVector /= neighbours;
        
        return separationVector.normalized;
    }
    
    // TARGET
    private Vector3 CalculateTargetVector()
    {
        // _interestPoint is set only while sparking, so in plain flight this term is zero and
        // separation, bounds and collisions do the steering.
        if (_interestPoint == null)
        {
            return Vector3.zero;
        }
        
        var target = _interestPoint.position + _interestPoint.forward * _sparkOffset;
        
        return (target - _transform.position).normalized;
    }

    private Vector3 CalculateBoundsVector()
    {
        var offsetToCenter = _origin - _transform.position;

        // True when the drone is farther from the origin than BoundsRadius, for example 12 units
        // out with the default 10.
        var isNearCenter = offsetToCenter.magnitude > _controller.BoundsRadius;

        // Being at or below GroundHeight takes precedence and pushes straight up, even outside the
        // bounds.
        if (_transform.position.y <= _controller.GroundHeight)
        {
            return Vector3.up;
        }
        // Outside the radius the pull is a unit vector back to the origin; inside it is zero,
        // which leaves CalculateMoveVector's blended vector in place.
        return isNearCenter ? offsetToCenter.normalized : Vector3.zero;
    }
    
    private bool IsHeadingForCollision()
    {
        RaycastHit hit;
        // Sweeps a sphere of _collisionRadius along forward for _collisionDistance, hitting only
        // layers in _collisionMask.
        if (Physics.SphereCast(_transform.position, _collisionRadius, _transform.forward, out hit, _collisionDistance, _collisionMask))
        {
            return true;
        }

        return false;
    }

    private Vector3 GetCollisionAvoidDir()
    {
        // Directions are local and run from forward toward backward, so the first clear one is the
        // clear path closest to the current heading; forward is returned when all are blocked.
        foreach (var curDir in DroneCollisionDefinition.Directions)
        {
            var dir = _transform.TransformDirection(curDir);
            var ray = new Ray(_transform.position, dir);
            if (!Physics.SphereCast(ray, _collisionRadius, _collisionDistance, _collisionMask))
            {
                return dir;
            }
        }
        return _transform.forward;
    }
    #endregion Behaviour
}
