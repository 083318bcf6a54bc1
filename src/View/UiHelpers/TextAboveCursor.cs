/*
 * Shows a text tooltip, optionally with an animal portrait, and each frame sets its horizontal
 * pivot from the ratio of a watched width to its own width. The two Show overloads differ only in
 * whether the portrait is enabled and initialised for an animal type. Both move the object to
 * first sibling, set the text, apply the StringsController font setup and activate it. Hide
 * deactivates it.
 */
using Controller;
using Framework;
using TMPro;
using UnityEngine;
using Utils;
using View.UiHelpers.AnimalInterface;

namespace View.UiHelpers
{
    public class TextAboveCursor : MonoBehaviour
    {
        [SerializeField] private RectTransform widthToWatch;
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private AnimalPortraitIcon portraitIcon;
        
        private RectTransform _rectTransform;
        private StringsController stringsController;
        
        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            stringsController = MonoSingleton<StringsController>.Instance;
        }

        private void Update()
        {
            var pivot = _rectTransform.pivot;
            // Pivot x is half the ratio of the watched width to this rect's width, never below 0.
            // For example, a watched width of 100 in a 400-wide rect gives 0.125.
            pivot.x = Mathf.Max(0f, widthToWatch.GetLocalWidth() / _rectTransform.GetLocalWidth()) / 2f;
            _rectTransform.pivot = pivot;
        }
        
        public void Show(string s)
        {
            // The controller is fetched again when Awake stored null, for example when the
            // singleton did not exist yet.
            if (stringsController == null)
            {
                stringsController = MonoSingleton<StringsController>.Instance;
            }
            
            // As first sibling, it is drawn behind the other children of its parent.
            transform.SetAsFirstSibling();
            text.text = s;
		    
            // The text reference is replaced by whatever SetUpFont returns.
            text = stringsController.SetUpFont(text, true);
            portraitIcon.gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        public void Show(string s, Model.AnimalType animalType)
        {
            if (stringsController == null)
            {
                stringsController = MonoSingleton<StringsController>.Instance;
            }
            
            transform.SetAsFirstSibling();
            text.text = s;

            text = stringsController.SetUpFont(text, true);
            portraitIcon.gameObject.SetActive(true);
            portraitIcon.Init(animalType);
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
