/*
 * Debug controls for a test scene, skipped in frames when the window lacks focus. F1 to F5 set the
 * time scale, the arrow keys cycle which camera in the array renders, and WASD slides that camera
 * level across the scene. _cameraIndex is the state shared by switching and movement, and the
 * global Time.timeScale is reset to 1 when the object is destroyed.
 */
using Lib.Debug;
using UnityEngine;
using UnityEngine.InputSystem;

public class AnimalTestController : MonoBehaviour
{
    [SerializeField] private Camera[] cameras;
    [SerializeField] private float moveSpeed;

    private int _cameraIndex;

    private void Start()
    {
        _cameraIndex = 0;
        SetActiveCamera(_cameraIndex);
    }

    private void Update()
    {
        if (!Application.isFocused)
        {
            return;
        }

        TimeScale();
        UpdateMovement();
        SwitchCameras();
    }

    private void SetActiveCamera(int index)
    {
        for (var i = 0; i < cameras.Length; i++)
        {
            // Turns on the camera at index and turns off every other one, so one camera renders
            // whenever index is in range.
            cameras[i].enabled = i == index;
        }
    }

    private static void TimeScale()
    {
        // The else-if chain applies at most one scale per frame, and when several of these keys go
        // down together the lowest F key wins.
        if (Keyboard.current.f1Key.wasPressedThisFrame)
        {
            DebugUtils.SetTimeScale(0.1f);
        }
        else if (Keyboard.current.f2Key.wasPressedThisFrame)
        {
            DebugUtils.SetTimeScale(0.5f);
        }
        else if (Keyboard.current.f3Key.wasPressedThisFrame)
        {
            DebugUtils.SetTimeScale(1.0f);
        }
        else if (Keyboard.current.f4Key.wasPressedThisFrame)
        {
            DebugUtils.SetTimeScale(2.0f);
        }
        else if (Keyboard.current.f5Key.wasPressedThisFrame)
        {
            DebugUtils.SetTimeScale(3f);
        }
    }

    private void SwitchCameras()
    {
        if (Keyboard.current.rightArrowKey.wasPressedThisFrame)
        {
            // Wraps both ways: with 3 cameras, right from index 2 gives 0 and left from index 0
            // gives 2.
            _cameraIndex += 1;
            if (_cameraIndex >= cameras.Length)
            {
                _cameraIndex = 0;
            }

            SetActiveCamera(_cameraIndex);
        }
        else if (Keyboard.current.leftArrowKey.wasPressedThisFrame)
        {
            _cameraIndex -= 1;
            if (_cameraIndex < 0)
            {
                _cameraIndex = cameras.Length - 1;
            }

            SetActiveCamera(_cameraIndex);
        }
    }

    private void UpdateMovement()
    {
        var moveDir = Vector3.zero;
        var camera = cameras[_cameraIndex];
        if (Keyboard.current.wKey.isPressed)
        {
            var playerCameraForward = camera.transform.forward;
            // Zeroing the vertical part keeps movement level even when the camera is tilted.
            playerCameraForward.y = 0;
            moveDir += playerCameraForward.normalized;
        }

        if (Keyboard.current.sKey.isPressed)
        {
            var playerCameraForward = camera.transform.forward;
            playerCameraForward.y = 0;
            moveDir -= playerCameraForward.normalized;
        }

        if (Keyboard.current.aKey.isPressed)
        {
            var playerRight = camera.transform.right;
            playerRight.y = 0;
            moveDir -= playerRight.normalized;
        }

        if (Keyboard.current.dKey.isPressed)
        {
            var playerRight = camera.transform.right;
            playerRight.y = 0;
            moveDir += playerRight.normalized;
        }

        // Normalizing keeps diagonals as fast as straight moves, and opposite keys cancel to a
        // zero vector that stays zero after normalizing.
        camera.transform.position += moveDir.normalized * moveSpeed * Time.deltaTime;
    }

    #region ### Application Unloading and Quitting Events ###

    private void OnDestroy()
    {
        Time.timeScale = 1.0f;
    }

    #endregion
}
