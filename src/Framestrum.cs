/*
 * Draws the attached camera's view volume as a translucent yellow gizmo, in edit mode too.
 * Orthographic cameras get a wire box and perspective cameras get a frustum. _show follows the
 * component's enabled state. SaveGameTest below is an empty MonoBehaviour.
 */
using System;
using System.Runtime.CompilerServices;
using Framework;
using UnityEngine;
using Utils;

[ExecuteInEditMode] 
public class CameraFrustrumGizmo : MonoBehaviour
{
    private Boolean _show = true;
    private Camera _camera;
    private void Awake()
    {
        _camera = GetComponent<Camera>();
    }

    void Update()
    {
    }
    void OnEnable() {
        _show = true;
        // Fetches the camera here if Awake left it unset.
        if (_camera == null)
        {
            _camera = GetComponent<Camera>();
        }
    }
    void OnDisable() {
        _show = false;
    }
    
    // Draw the frustum everytime the scene is drawn
    void OnDrawGizmos()
    {
        if (_show)
        {
            // Set the Gizmos color
            Gizmos.color = new Color(1.0f, 0.85f, 0.0f, 0.35f);
            // Save the current gizmos matrix
            Matrix4x4 temp = Gizmos.matrix;

            // Set Gizmos to be drawn in local coordinates
            if (_camera.orthographic)
            {
                // spread and height are half extents, passed through Double for the full box size.
                // The box centre sits halfway between the clip planes; for example, near 1 and far
                // 11 give depth 10 centred at z 6.
                float spread = _camera.orthographicSize * _camera.aspect;
                float height = _camera.orthographicSize;
                float distance = _camera.farClipPlane - _camera.nearClipPlane;
                Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.localScale);
                Gizmos.DrawWireCube(Vector3.forward * (distance / 2f) + Vector3.forward * _camera.nearClipPlane, new Vector3(spread.Double(), height.Double(), distance));
            }
            else
            {
                // Scale is left out here, unlike the orthographic box, so the frustum ignores the
                // transform's scale.
                Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
                Gizmos.DrawFrustum(new Vector3(0.0f, 0.0f, _camera.nearClipPlane), _camera.fieldOfView, _camera.farClipPlane, _camera.nearClipPlane, _camera.aspect);
            }
            

            // Restore the previous matrix, incase someone needs it
            Gizmos.matrix = temp;
        }
    }
}


public class SaveGameTest : MonoBehaviour
{
}
