/*
 * Selects the first child button on Start, so at least one child Button must exist, and passes
 * each selection on to the selector. Each frame it remembers the event system's selected object
 * and selects it again whenever the selection becomes empty.
 */
using RenmeVia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour
{
	[SerializeField]
	private MainMenuSelector selector;

	private Button[] _buttons;

	private void Awake()
	{
		_buttons = GetComponentsInChildren<Button>();
	}

	private void Start()
	{
		_buttons[0].Select();
	}

	public void Select(Button button)
	{
		selector.Select(button.transform);
	}

	private GameObject _selected;

	private void Update()
	{
		EventSystem eventSystem = EventSystem.current;
		
		// This ensures the menu always has something selected...
		if (eventSystem.currentSelectedGameObject == null && _selected != null)
		{
			eventSystem.SetSelectedGameObject(_selected);
		}
		
		if (eventSystem.currentSelectedGameObject != null)
			_selected = EventSystem.current.currentSelectedGameObject;
	}
}
