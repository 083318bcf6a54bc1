/*
 * Moves and scales the rain particle system to follow the camera zoom. Each frame it lerps between
 * the minimum and maximum offset and scale using the CameraController's OrthoRatio.
 * FormerlySerializedAs keeps values that were saved under the old underscored field names.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace View.Effects
{
    public class RainSystemHelper : MonoBehaviour
    {
        [FormerlySerializedAs("_mainCamera")]
        [SerializeField]
        private Camera mainCamera;
        [FormerlySerializedAs("_rainParticles")]
        [SerializeField]
        private ParticleSystem rainParticles;
        [FormerlySerializedAs("_minOffset")]
        [SerializeField]
        private Vector3 minOffset;
        [FormerlySerializedAs("_maxOffset")]
        [SerializeField]
        private Vector3 maxOffset;
        [SerializeField]
        private Vector3 minScale;
        [SerializeField]
        private Vector3 maxScale;
        
        private CameraController _cameraController;

        private void Start()
        {
            _cameraController = mainCamera.GetComponent<CameraController>();
        }

        private void Update()
        {
            // OrthoRatio is the lerp factor, and Vector3.Lerp clamps it to 0–1, so 0.5 gives a
            // point halfway between the minimum and maximum values.
            var zoomLerp = _cameraController.OrthoRatio;
            rainParticles.transform.localPosition = Vector3.Lerp(minOffset, maxOffset, zoomLerp);
            rainParticles.transform.localScale = Vector3.Lerp(minScale, maxScale, zoomLerp);
        }
    }
}
