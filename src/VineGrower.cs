/*
 * Owns the start, current and end markers and the list of every vine it spawns. SetProgress moves
 * Current along the start-to-end line, and every vine steers toward it. Update advances each vine
 * by the frame time unless paused. ImmediatelySetProgress pauses that and runs fixed steps in a
 * coroutine until each vine reports complete. Initialize must run first, because it creates the
 * markers, sets the bounds that vines steer back into, and spawns the root vines at Start aimed at
 * End.
 */
using Framework;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using View.Handlers;

public class VineGrower : MonoBehaviour
{
    private List<Vine> _vines = new List<Vine>();

    [SerializeField]
    private Vine _rootVinePrefab;

    [SerializeField]
    private int _rootVineCount = 3;

    private Transform _start;
    private Transform _current;
    private Transform _end;

    private bool _isPaused;

    private float _progressPercent;

    private FloatRange _boundsWidth;
    private FloatRange _boundsHeight;

    private Transform _vineContainer;

    public Transform Current => _current;

    public Vector3 Heading => _end.position - _start.position;

    public FloatRange BoundsWidth => _boundsWidth;

    public FloatRange BoundsHeight => _boundsHeight;

    public void Initialize(Vector3 start, Vector3 end, float height)
    {

        _start = new GameObject("Start").transform;
        _start.parent = transform;

        _current = new GameObject("Current").transform;
        _current.parent = transform;

        _end = new GameObject("End").transform;
        _end.parent = transform;

        // The resource tornado handler is given the Current marker as its resourceOriginOnUi.
        MonoSingleton<ResourceTornadoHandler>.Instance.resourceOriginOnUi = _current;

        _start.position = start;
        _current.position = start;
        _end.position = end;

        _vineContainer = new GameObject("VineContainer").transform;
        _vineContainer.transform.SetParent(transform);
        _vineContainer.transform.localPosition = Vector3.zero;

        _boundsWidth = new(_start.position.x, _end.position.x);
        // The height range is centred on the start point's y. For example, start y 2 with height 4
        // gives 0 to 4.
        _boundsHeight = new(_start.position.y - height.Half(), _start.position.y + height.Half());

        for (int i = 0; i < _rootVineCount; i++)
        {
            SpawnVine(_rootVinePrefab, _start.position + new Vector3(0, RandomUtil.RandomValue() * 0.1f, 0), (_end.position - _start.position).normalized);
        }

        _progressPercent = 0;
    }

    private void Update()
    {
        if (!_isPaused)
        {
            Solve();
        }
    }

    private void Solve()
    {
        if (_vines.Count == 0)
        {
            return;
        }

        // The loop runs backward from the count at its start, so vines added by SpawnVine during
        // this pass are not solved until the next frame.
        for (int i = _vines.Count - 1; i >= 0; i--)
        {
            _vines[i].Solve(Time.deltaTime, true);
        }
    }

    public void SetProgress(float toPercent)
    {
        _progressPercent = toPercent;
        // Clamped so that Current stays between Start and End; 0.5 puts it halfway.
        _progressPercent = Mathf.Clamp01(_progressPercent);
        Progress();
    }

    private void Progress()
    {
        _current.position = _start.position + Heading * _progressPercent;
    }

    public void ImmediatelySetProgress(float progress)
    {
        SetProgress(progress);

        if (progress > 0)
        {
            // The coroutine only runs for positive progress, because at zero there is nothing to
            // grow.
            StartCoroutine(ForceSolve());
        }
    }

    private IEnumerator ForceSolve()
    {
        _isPaused = true;
        float time = Time.time;

        yield return null;

        int completeCount = 0;
        // Every vine, including branches spawned inside this loop, takes fixed 60 Hz steps without
        // animation until the complete count equals the current vine count.
        do
        {
            completeCount = 0;

            for (int i = _vines.Count - 1; i >= 0; i--)
            {
                _vines[i].Solve(0.01666f, false);

                if (_vines[i].IsComplete)
                {
                    completeCount++;
                }
            }
        } while (completeCount != _vines.Count);

        yield return null;

        Debug.Log($"Vine Grew in {Time.time - time}.");
        _isPaused = false;
    }

    private bool CheckCompleted()
    {
        int completeCount = 0;

        for (int i = _vines.Count - 1; i >= 0; i--)
        {
            if (_vines[i].IsComplete)
            {
                completeCount++;
            }
        }

        if (completeCount == _vines.Count)
        {
            return true;
        }

        return false;
    }

    public void SpawnVine(Vine prefab, Vector3 position, Vector3 direction)
    {
        Vine v = Instantiate(prefab, position, Quaternion.identity);
        v.transform.parent = _vineContainer;
        _vines.Add(v);
        // The vine ID is the list count after adding, so IDs start at 1. The seed is a random
        // value from 0 to 1.
        v.Initialize(this, _vines.Count, Random.Range(0f, 666f) / 666f, direction);
    }
}
