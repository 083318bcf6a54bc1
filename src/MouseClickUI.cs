/*
 * A click ripple that starts at zero scale, grows toward twice its authored scale and fades to
 * clear over a quarter second. It then lingers until it destroys itself after one second.
 */
using UnityEngine;
using UnityEngine.UI;

public class MouseClickUI : MonoBehaviour
{
    private Image _image;
    private float _currentTime;
    private Vector3 _startScale;
    private Color _startColour;
    float _time = 0.25f;
    float _toScale = 2;

    private void Awake()
    {
        _image = GetComponent<Image>();
        _startScale = transform.localScale;
        transform.localScale = Vector3.zero;
        _startColour = _image.color;
    }

    public void Update()
    {
        _currentTime += Time.deltaTime;
        if (_currentTime > 1)
        {
            Destroy(gameObject);
            return;
        }

        var percent = _currentTime / _time;
        _image.color = Color.Lerp(_startColour, Color.clear, percent);
        // Lerping from the current scale eases out. Past 0.25 s the percent exceeds 1, and Lerp
        // clamps it, so the values stay at their end state.
        var lerpVector = Vector3.Lerp(transform.localScale, _startScale * _toScale, percent);
        transform.localScale = new Vector3(lerpVector.x, lerpVector.y, 1);
    }
}
