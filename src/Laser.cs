/*
 * Reusable laser beam: Shoot draws a line between two points and hides the object again after
 * lifetime seconds instead of destroying it.
 */
using UnityEngine;

public class Laser : MonoBehaviour
{
    [SerializeField] private float lifetime = 0.25f;
    private LineRenderer _lineRenderer;

    private void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();
    }

    public void Shoot(Vector3 start, Vector3 end)
    {
        if (_lineRenderer == null)
        {
            // Awake does not run while the object is inactive, so the first Shoot may need to
            // fetch the LineRenderer itself.
            _lineRenderer = GetComponent<LineRenderer>();
        }
        _lineRenderer.SetPositions(new []{start, end});
        gameObject.SetActive(true);
        
        Invoke(nameof(SelfDestruct), lifetime);
    }

    private void SelfDestruct()
    {
        gameObject.SetActive(false);
    }
}
