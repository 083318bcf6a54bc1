/*
 * On screens wider than the reference aspect, sets the orthographic size so the visible width
 * matches the reference, never going below minimumOrtho. For example, reference 1920x1080 with
 * size 5 on a 2560x1080 screen gives 3.75.
 */
using UnityEngine;

namespace View.UiHelpers
{
    public class MainMenuCamera : MonoBehaviour
    {
        [SerializeField] private Vector2 referenceSize;
        [SerializeField] private float referenceOrthoSize;
        [SerializeField] private float minimumOrtho;

        private Camera _camera;

        private void Start()
        {
            _camera = GetComponent<Camera>();
        }

        private void Update()
        {
            if ((float) Screen.width / Screen.height > referenceSize.x / referenceSize.y)
            {
                float referenceSizeRatio = (float) Screen.height / Screen.width * referenceSize.x;

                float ortho = referenceOrthoSize * referenceSizeRatio / referenceSize.y;
                _camera.orthographicSize = Mathf.Max(ortho, minimumOrtho);
            }
        }
    }
}
