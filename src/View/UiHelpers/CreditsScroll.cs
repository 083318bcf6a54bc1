/*
 * Scrolls the credits panel upward each frame at a set speed, ten times faster while any mouse
 * button is held. Once it has passed the canvas height plus a margin above its own height, it
 * starts the world map's post-credits sequence and deactivates itself.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Framework;
using Utils;
using WorldMap;

namespace View.UiHelpers
{
    public class CreditsScroll : MonoBehaviour
    {
        [SerializeField] private Canvas canvas;
        [SerializeField] private float speed = 40;
        private RectTransform _rectTransform;

        private void Start()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            var accelerator = 1f;
            if (Mouse.current.leftButton.isPressed || Mouse.current.rightButton.isPressed || Mouse.current.middleButton.isPressed)
            {
                accelerator = 10f;
            }
            // Example: at a speed of 40 the panel rises 40 units a second, or 400 while a button
            // is held.
            _rectTransform.anchoredPosition += Vector2.up * speed * Time.deltaTime * accelerator;

            var canvasRect = canvas.transform as RectTransform;
            var rectHeight = canvasRect.GetLocalHeight();
            
            var buffer = 100f; // Move more to the top
            var newY = _rectTransform.anchoredPosition.y;
            var credPos = _rectTransform.GetLocalHeight();
            
            // Example: with credits 3000 high and a canvas 1080 high, the scroll ends once the y
            // position passes 4180. Deactivating the object stops Update, so the sequence starts
            // only once.
            if(newY > credPos + (rectHeight + buffer))
            {
                Debug.Log($"Credit scroll stops at {_rectTransform.anchoredPosition.y}");
                MonoSingleton<WorldMapSceneHandler>.Instance.PlayPostCreditsSequence();
                gameObject.SetActive(false);
            }
        }
    }
}
