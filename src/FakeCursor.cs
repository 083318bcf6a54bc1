/*
 * A singleton UI cursor that hides itself on Awake. It is shown or hidden by toggling its
 * GameObject, and it glides to target positions with an eased tween.
 */
using DG.Tweening;
using Framework;
using UnityEngine;

public class FakeCursor : SingletonBehaviour<FakeCursor>
{
    private RectTransform _rectTransform;

    protected override void Awake()
    {
        base.Awake();
        HideCursor();
        _rectTransform = GetComponent<RectTransform>();
    }

    public void ShowCursor()
    {
        gameObject.SetActive(true);
    }

    public void HideCursor()
    {
        gameObject.SetActive(false);
    }

    public void MoveCursor(Vector3 newPos, float duration)
    {
        // newPos is in the same world space that GetPosition reads back.
        _rectTransform.DOMove(newPos, duration).SetEase(Ease.InOutCubic);
    }

    public Vector3 GetPosition()
    {
        return _rectTransform.position;
    }
}
