/*
 * Drives the system mouse from code and shows a pointer image that follows it. MoveMouse runs one
 * coroutine at a time, which warps the pointer step by step along a line and then calls back at
 * the destination. ClickMouse queues a synthetic left press and release, with optional ripple
 * feedback.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;

public class GodMouse : MonoBehaviour
{
    [SerializeField] private MouseClickUI clickPrefab;
    private Vector3 _startScale;
    [SerializeField] private Image _mouseImage;
    private Mouse _mouse;
    private Coroutine _mouseMoveRoutine;

    private void Awake()
    {
        _startScale = Vector3.one;
        HideVisual();
        _mouse = Mouse.current;
        _mouse.MakeCurrent();
    }

    private void Update()
    {
        // Copies the pointer's screen position every frame, so the image tracks warped positions
        // too.
        transform.position = _mouse.position.ReadValue();
    }

    public void MouseClickFeedback()
    {
        var clickInstance = Instantiate(clickPrefab, transform, false);
        clickInstance.transform.position = transform.position;
    }

    public void Show()
    {
        _mouseImage.transform.localScale = Vector3.zero;
        _mouseImage.gameObject.SetActive(true);
        _mouseImage.transform.DOScale(_startScale, 0.5f);
        _mouseImage.transform.DORestart(true);
    }

    public void Hide()
    {
        // Starting from full scale means the shrink always runs the whole half second before
        // HideVisual deactivates the image.
        _mouseImage.transform.localScale = _startScale;
        _mouseImage.transform.DOScale(Vector3.zero, 0.5f).OnComplete(HideVisual);
        _mouseImage.transform.DORestart(true);
    }

    private void HideVisual()
    {
        _mouseImage.gameObject.SetActive(false);
    }

    public void MoveMouse(Vector2 start, Vector2 destination, System.Action<GodMouse> callback, float timeOverride = 0.1f)
    {
        // A move that is stopped here never reaches its callback.
        if (_mouseMoveRoutine != null)
        {
            StopCoroutine(_mouseMoveRoutine);
        }

        _mouseMoveRoutine = StartCoroutine(MoveMouseRoutine(start, destination, callback, timeOverride));
    }

    private IEnumerator MoveMouseRoutine(Vector2 start, Vector2 destination, System.Action<GodMouse> callback,
        float timeOverride)
    {
        WarpMouseToScreenPos(start);
        float time = timeOverride;
        float currentTime = 0;
        //Observed mouse missing delta and thus running hover checks before moving - lagging behind flow
        while (currentTime < time)
        {
            // Example: with time 0.1, a frame at currentTime 0.05 warps halfway. The loop can end
            // short of the destination, which the final warp below covers.
            var position = Vector2.Lerp(start, destination, currentTime / time);
            WarpMouseToScreenPos(position);
            currentTime += Time.deltaTime;
            yield return null;
        }

        // Waits one more frame before the exact final warp and the callback.
        yield return null;
        WarpMouseToScreenPos(destination);
        _mouseMoveRoutine = null;
        callback.Invoke(this);
    }

    public void WarpMouseToWorldPos(Vector3 worldPosition)
    {
        WarpMouseToScreenPos(WorldToScreenPos(worldPosition));
    }

    public void WarpMouseToScreenPos(Vector2 screenPosition)
    {
        _mouse.WarpCursorPosition(screenPosition);
        // Writing the position into the Input System state makes ReadValue return it at once,
        // instead of after the OS reports the move.
        InputState.Change(_mouse.position, screenPosition);
    }

    public Vector2 WorldToScreenPos(Vector3 worldPosition)
    {
        return Camera.main.WorldToScreenPoint(worldPosition);
    }

    public void ClickMouse(bool showFeedback)
    {
        // Both states sit at the current position and are queued in order, press first and then
        // release, so the device sees one left click.
        var mouseState = new MouseState[2];
        mouseState[0] = mouseState[0].WithButton(MouseButton.Left);
        mouseState[1] = mouseState[1].WithButton(MouseButton.Left, false);
        var currentPos = _mouse.position.ReadValue();
        mouseState[0].position = currentPos;
        mouseState[1].position = currentPos;

        InputSystem.QueueStateEvent(_mouse, mouseState[0]);
        InputSystem.QueueStateEvent(_mouse, mouseState[1]);

        if (showFeedback)
        {
            MouseClickFeedback();
        }
    }
}
