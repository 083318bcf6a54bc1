/*
 * Grows one vine as a LineRenderer whose last vertex follows a hidden target transform that steps
 * toward the grower's Current point. Each Solve call spawns leaves and flowers according to the
 * distance grown so far, turns and moves the target, writes the last vertex with a sine wobble,
 * may ask the grower to spawn a branch vine, and then decides whether to add a vertex. Initialize
 * must run before Solve, because it sets the line renderer, the target and the grower reference.
 * Line positions are kept in this object's local space and converted with TransformPoint whenever
 * something is spawned in the world.
 */
using System.Collections.Generic;
using Framework;
using UnityEngine;
using Utils;

public class Vine : MonoBehaviour
{
    [SerializeField]
    private Appendage[] _leafPrefabs;

    [SerializeField]
    private Appendage[] _flowerPrefabs;

    [Space]
    [Header("Setup")]
    [SerializeField]
    private float _maxVertexDist = 0.1f;

    [SerializeField]
    private float _widthMultiplier = 0.25f;

    [Space]
    [SerializeField]
    private float _growSpeed = 1f;
    [SerializeField]
    private float _turnSpeed = 0.5f;
    [SerializeField]
    private float _outOfBoundsTurnSpeed = 5f;
    /// <summary>
    /// A value of -1 means there is no length limit; otherwise Solve marks the vine complete once
    /// _curDist reaches this value.
    /// </summary>
    [SerializeField]
    private float _maxDist = -1f;

    [Header("VineSplit")]
    [SerializeField]
    private bool _canSplit;

    /// <summary>
    /// A value of -1 allows unlimited branches; a positive value is a budget that goes down by one
    /// per branch.
    /// </summary>
    [SerializeField]
    private int _vineSpawnCount = -1;

    [SerializeField]
    private Vine _vinePrefab;

    /// <summary>
    /// A new value is rolled after each branch, so gaps between branches vary within this range.
    /// </summary>
    [SerializeField]
    private Framework.FloatRange _nextVineDist = new(3f, 4f);

    private int _leafCount;

    private int _flowerCount;

    /// <summary>
    /// Lets the first branch appear after only 1.5 units instead of waiting for the rolled
    /// distance.
    /// </summary>
    private bool _firstSplit = true;

    [Header("Appendages")]
    [SerializeField]
    private float _maxLeavesPerUnit = 5f;

    [SerializeField]
    private float _maxFlowersPerUnit = 5f;

    private VineGrower _vineGrower;
    private LineRenderer _lr;
    private Transform _target;
    private bool _isComplete;
    private Transform _leafContainer;
    private int _vineID;
    private float _seed;
    private Vector3 _currentDir;
    private Vector3 _lastVel;
    /// <summary>
    /// Total length grown; it sets the leaf and flower counts and the phase of the oscillation.
    /// </summary>
    private float _curDist;
    /// <summary>
    /// Length grown since the last branch was spawned.
    /// </summary>
    private float _curVineDist;
    /// <summary>
    /// Length grown since the last vertex was added.
    /// </summary>
    private float _curVertDist;
    private Bounds _centerBounds;

    [Space]
    [Header("Animation")]
    [SerializeField]
    private Framework.FloatRange _osc = new(0.2f, 0.25f);
    [SerializeField]
    private Framework.FloatRange _oscFreq = new(10f, 20f);

    [SerializeField]
    private bool _debug;
    private Color _gizmoColor;

    public bool IsComplete => _isComplete;

    /// <summary>
    /// Both indexes assume at least two positions, which Initialize writes at indexes 0 and 1.
    /// </summary>
    private int LastIndex => _lr.positionCount - 1;
    private int SecondLastIndex => _lr.positionCount - 2;
    public void Initialize(VineGrower vineGrower, int vineID, float seed, Vector3 startDir)
    {
        _vineGrower = vineGrower;
        // Keeps the vine on the grower's z plane, so every vine lies on one 2D layer.
        transform.position = new Vector3(transform.position.x, transform.position.y, _vineGrower.transform.position.z);
        _leafContainer = new GameObject("LeafContainer").transform;
        _leafContainer.transform.SetParent(transform);
        _leafContainer.transform.localPosition = Vector3.zero;

        _vineID = vineID;
        _seed = seed;
        _currentDir = startDir;

        _curVineDist = 0;

        _osc.ChooseRandom();
        _oscFreq.ChooseRandom();

        _lr = GetComponent<LineRenderer>();
        // Both starting points sit at the local origin, so the first segment has zero length until
        // the target moves.
        _lr.SetPosition(0, Vector3.zero);
        _lr.SetPosition(1, Vector3.zero);
        _lr.widthMultiplier = _widthMultiplier;

        _target = new GameObject("Target").transform;
        _target.position = transform.position;
        _target.parent = transform;

        _nextVineDist.ChooseRandom();

        _lastVel = Vector3.zero;
    }

    private void Awake()
    {
        _gizmoColor = ColourUtil.RandomHue();
    }

    public void Solve(float deltaTime, bool animate)
    {
        // The -1 check keeps the sentinel from being read as an actual limit.
        if (_maxDist != -1 && _curDist >= _maxDist)
        {
            _isComplete = true;
            return;
        }

        Vector3 lastPos = _lr.GetPosition(LastIndex);
        Vector3 targetHeading = _target.position.HeadingTo(_vineGrower.Current.position);

        // A zero heading means the target has reached Current, so the vine stops and clears its
        // last velocity.
        if (targetHeading.magnitude == 0)
        {
            _lastVel = Vector3.zero;
            _isComplete = true;
            return;
        }

        HandleLeaves(animate);
        HandleFlowers(animate);

        // Scales the wobble phase by distance grown, not by time. For example, with _curDist 3,
        // frequency 10 and seed 0.5, the main term is sin(10.5) times the chosen amplitude.
        float distOffset = _curDist / 3f;

        // Offset along perpendicular line
        float osc = Mathf.Sin((distOffset * _oscFreq.ChosenValue) + _seed) * _osc.ChosenValue;
        // A second wave at twice the frequency and a fifth of the amplitude makes the wobble less
        // regular.
        float oscSmall = Mathf.Sin((distOffset * _oscFreq.ChosenValue * 2f) + _seed + 0.5f) * _osc.ChosenValue * 0.2f;
        float turnSpeed = _turnSpeed;

        if (lastPos.x.OutOfRange(_vineGrower.BoundsWidth) || lastPos.y.OutOfRange(_vineGrower.BoundsHeight))
        {
            turnSpeed = _outOfBoundsTurnSpeed;
        }

        _currentDir = Vector3.MoveTowards(_currentDir, targetHeading.normalized, deltaTime * turnSpeed);
        // Capping deltaTime at 0.016 stops a long frame from making a large jump. With growSpeed 1
        // and a 0.05 s frame, the step is still 0.016 times the length of _currentDir.
        Vector3 velocity = _currentDir * _growSpeed * Mathf.Min(deltaTime, 0.016f);
        // The target moves without the wobble and only the drawn vertex is offset, so the
        // oscillation never adds up in the path itself.
        SetTargetPosition(targetHeading, lastPos, velocity);
        Vector2 perpendicular = targetHeading.normalized.ToVector2().Perpendicular();
        SetPosition(velocity, perpendicular, osc, oscSmall);
        // Branching uses lastPos from before this step and the velocity that SetPosition just
        // stored.
        HandleVineSplitting(lastPos, _lastVel);
        HandleNewVertex(lastPos);
    }

    private void SetTargetPosition(Vector3 targetHeading, Vector3 lastPos, Vector3 velocity)
    {
        Vector3 seek = Vector3.zero;
        float slowDistance = 0.05f;

        if (targetHeading.magnitude > velocity.magnitude)
        {
            // seek is zero, so the target moves by exactly the velocity.
            _target.position += velocity + (seek * slowDistance);
        }
        else
        {
            // When the remaining distance is shorter than one step, the target snaps to Current
            // instead of overshooting it, which lets the next Solve see a zero heading.
            _target.position = _vineGrower.Current.position;
        }
    }

    private void SetPosition(Vector3 velocity, Vector3 direction, float osc, float oscSmall)
    {
        Vector3 offset = direction * (osc + oscSmall);

        _lr.SetPosition(LastIndex, transform.InverseTransformPoint(_target.position) + offset);

        _curDist += velocity.magnitude;
        _lastVel = velocity;
    }

    private void HandleNewVertex(Vector3 position)
    {
        // The distance keeps adding up while the line is straight, so a vertex is added as soon as
        // the path bends.
        _curVertDist += _lastVel.magnitude;

        // The angle test needs at least three points, meaning two segments.
        if (SecondLastIndex - 1 >= 0)
        {

            Vector3 segmentDir = _lr.GetPosition(SecondLastIndex - 1).DirectionTo(_lr.GetPosition(SecondLastIndex));
            Vector3 segmentToDir = _lr.GetPosition(SecondLastIndex).DirectionTo(_lr.GetPosition(LastIndex));
            float angle = Vector2.Angle(segmentDir, segmentToDir);

            // If the last two segments are within 1 degree of each other, no vertex is added; this
            // avoids dense points on straight runs.
            if (angle.Abs() <= 1)
            {
                return;
            }
        }

        if (_curVertDist >= _maxVertexDist)
        {
            _curVertDist = 0;
            _lr.positionCount++;
            // The new last vertex starts at the position passed in, and the next Solve moves it
            // toward the target.
            _lr.SetPosition(LastIndex, position);
        }
    }

    private void HandleVineSplitting(Vector3 position, Vector3 velocity)
    {
        if (!_canSplit)
        {
            return;
        }

        if (_vineSpawnCount == -1 || _vineSpawnCount > 0)
        {
            _curVineDist += velocity.magnitude;

            // The first branch fires once the vine has grown 1.5 units, even if the rolled
            // distance is larger.
            if (_curVineDist >= _nextVineDist.ChosenValue || (_firstSplit && _curVineDist >= 1.5f))
            {
                _firstSplit = false;

                if (_vineSpawnCount > 0)
                {
                    _vineSpawnCount--;

                    if (_vineSpawnCount < 0)
                    {
                        _vineSpawnCount = 0;
                    }
                }

                Vector3 lastPointPos = _lr.GetPosition(LastIndex);
                Vector3 secondLastPointPos = _lr.GetPosition(SecondLastIndex);


                // The branch leaves sideways: a perpendicular to the last segment, turned by
                // RandomInterval(25) and flipped to a random side.
                Vector2 randAngle = lastPointPos
                .DirectionTo(secondLastPointPos)
                .ToVector2()
                .Perpendicular()
                .Rotate(RandomUtil.RandomInterval(25))
                .FlipRandom();

                _curVineDist = 0;

                _nextVineDist.ChooseRandom();

                // position is in the vine's local line space, so it is turned into a world point
                // for the new vine.
                _vineGrower.SpawnVine(_vinePrefab, transform.TransformPoint(position), randAngle);
            }
        }
    }

    private void HandleLeaves(bool animate)
    {
        // The target count is the floor of density times length. For example, 5 per unit and 1.3
        // units gives 6; with 4 leaves already placed, leafDiff is 2.
        int leafDiff = (int)(_maxLeavesPerUnit * _curDist) - _leafCount;

        // At most one leaf is spawned per Solve, even when the count is behind.
        if (leafDiff > 0)
        {
            Vector2 direction = _lr.GetPosition(LastIndex).DirectionTo(_lr.GetPosition(SecondLastIndex))
                .ToVector2()
                .Perpendicular()
                .FlipRandom()
                .Rotate(RandomUtil.RandomInterval(45));

            Appendage prefabChosen = _leafPrefabs[0];

            // The prefabs are tested from last to first, and the first whose SpawnWeight is at
            // least Random.value wins. Later entries therefore get the first chance, and entry 0
            // is the fallback.
            for (int i = _leafPrefabs.Length - 1; i >= 0; i--)
            {
                if (Random.value <= _leafPrefabs[i].SpawnWeight)
                {
                    prefabChosen = _leafPrefabs[i];
                    break;
                }
            }

            SpawnAppendage(prefabChosen, GetIndexToSpawnAppendage(leafDiff, 3), direction, animate);
            _leafCount++;
        }
    }

    private void HandleFlowers(bool animate)
    {
        int flowerDiff = (int)(_maxFlowersPerUnit * _curDist) - _flowerCount;

        if (flowerDiff > 0)
        {
            // Flowers get a random prefab, a position nudged by up to 0.1 in a random 2D
            // direction, and a random facing.
            SpawnAppendage(_flowerPrefabs.ChooseOne(), GetIndexToSpawnAppendage(flowerDiff, 3) + RandomUtil.RandomDirection2D().ToVector3() * 0.1f, RandomUtil.RandomDirection2D(), animate);
            _flowerCount++;
        }
    }

    /// <summary>
    /// Returns a local position. With a backlog of one, it picks a point on the newest segment.
    /// With a larger backlog, it picks a point on a random segment within fromDistBehind of the
    /// head, so catch-up spawns spread out behind the tip.
    /// </summary>
    private Vector3 GetIndexToSpawnAppendage(int amountToSpawn, float fromDistBehind)
    {
        if (amountToSpawn == 1)
        {
            return GetRandomPointOnSegmentBehindIndex(LastIndex);
        }

        for (int i = 0; i < amountToSpawn; i++)
        {
            float distBehind = 0;
            List<int> indexes = new();

            // Walks back from the head, summing segment lengths, and keeps each index whose total
            // is still within fromDistBehind.
            for (int j = _lr.positionCount - 1; j >= 1; j--)
            {
                Vector3 heading = _lr.GetPosition(j).HeadingTo(_lr.GetPosition(j - 1));
                distBehind += heading.magnitude;

                if (distBehind > fromDistBehind)
                {
                    break;
                }

                indexes.Add(j);
            }

            if (indexes.Count > 0)
            {
                return GetRandomPointOnSegmentBehindIndex(indexes.ChooseOne());
            }
        }

        // Used when even the newest segment is longer than fromDistBehind, so nothing was
        // collected.
        return GetRandomPointOnSegmentBehindIndex(LastIndex);
    }

    private Vector3 GetRandomPointOnSegmentBehindIndex(int index)
    {
        // Picks a random fraction of the way from this vertex back toward the previous one. Index
        // 0 has no previous vertex, so the vertex itself is returned.
        if (index >= 1)
        {
            Vector3 pointPos = _lr.GetPosition(index);
            Vector2 forward = pointPos.HeadingTo(_lr.GetPosition(index - 1));
            return pointPos + forward.ToVector3() * Random.value;
        }

        return _lr.GetPosition(index);
    }

    private void SpawnAppendage(Appendage prefab, Vector3 position, Vector2 direction, bool animate)
    {
        // Positions come from the line's local space, so they are converted to world space before
        // instantiating.
        Appendage a = Instantiate(prefab, transform.TransformPoint(position), direction.ToRotation());
        a.Initialize(animate);
        a.transform.parent = _leafContainer;
    }

    private void OnDrawGizmos()
    {
        if (!_debug)
        {
            return;
        }

        Gizmos.color = _gizmoColor;
        // Draws one sphere per line vertex in this vine's random hue when _debug is set.
        for (int i = 0; i < _lr.positionCount; i++)
        {
            Gizmos.DrawSphere(_lr.GetPosition(i), 0.1f);
        }
    }
}
