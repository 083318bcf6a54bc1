/*
 * Each frame moves this camera back along its own forward axis from the target mesh's starting
 * position so the mesh fits in view. The screen aspect ratio decides whether width or depth is the
 * limiting dimension. Start must run first to cache the camera, the transform and that reference
 * position.
 */
using UnityEngine;

namespace View.UiHelpers
{
    public class PerspectiveCameraUI : MonoBehaviour
    {
        [SerializeField] private float aspectSwitchThreshold = 1.77f;
        [SerializeField] private Vector2 margin;
        [SerializeField] private MeshRenderer targetMesh;
        
        private Vector3 _refPosition;
        private Camera _camera;
        private Transform _transform;

        private void Start()
        {
            _camera = GetComponent<Camera>();
            _transform = transform;
            _refPosition = targetMesh.gameObject.transform.position;
        }

        private void Update()
        {
            float camAspect = (float)Screen.width / Screen.height;
            // Below the threshold (narrower than about 16:9 by default), the x extent scaled by
            // margin.x is fitted to the vertical half angle multiplied by the aspect ratio.
            // Otherwise, the z extent scaled by margin.y is fitted to the vertical half field of
            // view.
            if (aspectSwitchThreshold > camAspect)
            {
                float z = targetMesh.bounds.extents.x * margin.x / Mathf.Sin(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad / Screen.height * Screen.width);
                _transform.position = _refPosition - _transform.forward * z;
            }
            else
            {
                // Distance is extent divided by the sine of the half angle. For example, a
                // 60-degree field of view gives sin 30° = 0.5, so an extent of 2 with margin 1
                // puts the camera 4 units back.
                float z = targetMesh.bounds.extents.z * margin.y / Mathf.Sin(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
                _transform.position = _refPosition - _transform.forward * z;
            }
        }
    }
}
