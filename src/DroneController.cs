/*
 * Singleton that spawns and despawns the drone flock. It also exposes the shared values drones
 * read each frame: bounds radius, ground height, the live drone list and the interest point pool.
 * Spawning runs as a coroutine that tops the flock up to _count, one drone per interval. Despawn
 * tells every listed drone to go and empties the list. DroneInterestPoints supplies the pool
 * through SetInterestPoints, which must happen before any drone tries to spark.
 */
using System.Collections;
using System.Collections.Generic;
using Framework;
using UnityEngine;
using Utils;

public class DroneController : MonoSingleton<DroneController>
{
    [SerializeField] private Transform[] _spawnPoints;
    
    [Header("Bounds")]
    [SerializeField] private float _boundsRadius = 10f;
    [SerializeField] private float _groundHeight = 1.0f;
    
    [Header("DRONE SETUP")]
    [SerializeField] private Drone _dronePrefab;
    [SerializeField] private int _count = 6;
    [SerializeField] private float _spawnInterval = 0.25f;
    private Transform _droneParent;
    private List<Drone> _drones;

    private DroneInterestPoints _droneInterestPoints;
    
    private Coroutine _spawnRoutine;
    public float BoundsRadius => _boundsRadius;
    public float GroundHeight => _groundHeight;
    public List<Drone> Drones => _drones;
    public DroneInterestPoints InterestPoints => _droneInterestPoints;
    
    
    public override void Awake()
    {
        base.Awake();
        // The list exists only after Awake; every drone reads it for separation.
        _drones = new List<Drone>();

        // Spawned drones are parented under this child object, keeping them grouped under the
        // controller.
        _droneParent = new GameObject("Drones").transform;
        _droneParent.SetParent(transform);
    }

    public void SetInterestPoints(DroneInterestPoints points)
    {
        _droneInterestPoints = points;
    }
    public void Spawn()
    {
        // Random.Range with ints excludes the upper bound, so any index of _spawnPoints can be
        // picked.
        var spawnPoint = _spawnPoints[Random.Range(0, _spawnPoints.Length)];
        Spawn(spawnPoint.position);
    }

    public void Spawn(Vector3 spawnPoint)
    {
        if (_spawnRoutine != null)
        {
            Debug.LogError("Drone spawner already spawning drones.");
        }
        // Starts only when below _count, so calling Spawn with a full flock does nothing.
        if (_drones.Count < _count) _spawnRoutine = StartCoroutine(SpawnRoutine(spawnPoint));
    }

    private IEnumerator SpawnRoutine(Vector3 spawnPoint)
    {
        // Tops up instead of spawning a fixed batch: with _count 6 and 2 alive it spawns 4, 0.25 s
        // apart by default.
        int toSpawn = _count - _drones.Count;
        for (int i = 0; i < toSpawn; i++) 
        {
            // Each drone gets its own randomly chosen spawn point and a random facing.
            Vector3 spawnPos = GetSpawnPoint();
            Vector3 spawnDir = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized;
            var newDrone = Instantiate(_dronePrefab, 
                spawnPos,
                       Quaternion.LookRotation(spawnDir));
            
            // Runs right after instantiation, before the drone's first Update, which needs the
            // controller and origin this sets.
            newDrone.Initialize(this);
            
            newDrone.transform.SetParent(_droneParent);
            
            _drones.Add(newDrone);
            
            yield return new WaitForSeconds(_spawnInterval);
        }
        // Cleared at the end so a later Spawn call does not log an overlap.
        _spawnRoutine  = null;
        
    }

    public void Despawn()
    {
        foreach (var drone in _drones)
        {
            drone.Despawn();
        }
        // Emptying the list lets the next Spawn refill the whole flock.
        _drones.Clear();
    }
    private Vector3 GetSpawnPoint()
    {
        return _spawnPoints.ChooseOne().position;
    }
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        // Editor outline of the bounds sphere that CalculateBoundsVector keeps drones within.
        Gizmos.DrawWireSphere(transform.position, _boundsRadius);
    }
}
