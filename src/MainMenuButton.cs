/*
 * Hovering a menu button selects it. Selecting it tells the parent menu controller and restarts a
 * flash: the highlight snaps to full width at 5% alpha, then over half a second shrinks its
 * x-scale to zero and fades.
 */
using Framework;
using RenmeVia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainMenuButton : MonoBehaviour, IPointerEnterHandler, ISelectHandler
{
	[SerializeField] private Transform selectTransform;
	private Button _button;
	private MainMenuController _controller;
	private Image _selectImage;
	private float _time;

	private void Awake()
	{
		_button = GetComponent<Button>();
		_controller = GetComponentInParent<MainMenuController>();
		_selectImage = selectTransform.GetComponent<Image>();
	}

	private void Start()
	{
		// A timer of 5 is already past the flash's end, so nothing shows before the first
		// selection.
		_time = 5f;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		_button.Select();	
	}

	public void OnSelect(BaseEventData eventData)
	{
		_controller.Select(_button);
		_selectImage.color = new Color(1f, 1f, 1f, .05f);
		selectTransform.localScale = Vector3.one;
		_time = 0f;

	}

	private void Update()
	{
		_time += Time.deltaTime * 2f;
		selectTransform.localScale = new Vector3(
			Easing.Ease(1f, 0f, Mathf.Clamp01(_time), easing: EasingType.EaseOutQuad),
			1f, 1f
		);
		_selectImage.color = new Color(1f, 1f, 1f, Mathf.Clamp01(1f - _time)*.05f);
	}
}
