/*
 * Shows one climate condition as an icon. Each frame it checks the condition against the game's
 * climate state, darkening the icon and showing a complete mark while the condition holds.
 * Hovering builds a tooltip that lists each required threshold, coloured ideal or poor, plus a
 * reward line that is struck through once the condition's key is among the paid-out thresholds.
 * The tooltip appears beside the panel. Leaving hides it and clears threshold filters unless touch
 * mode is on. Init must run first, because Update and the pointer handlers use the condition and
 * rect transform it sets.
 */
using System;
using DG.Tweening;
using Framework;
using Sirenix.OdinInspector;
using RenmeVia;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Utils;
using View.Handlers;
using View.UiHelpers;
using Color = UnityEngine.Color;
using Random = UnityEngine.Random;

public class ClimateThresholdPanel : TouchablePopUp, IPointerClickHandler
{
	[SerializeField] private Image Icon;
	[SerializeField] private Image PipIcon;

	[SerializeField] private Image CompleteIcon;
	[SerializeField] private Image Outline;
	[SerializeField] private Image CompleteHighlight;

	[SerializeField] private Color HoverColour;
	[SerializeField] private Color ActiveColour;
	[SerializeField] private Color InactiveColour;
	
	private Data.Climate.ClimateCondition _condition;
	/// <summary>
	/// Holds the previous frame's result, so the highlight flash fires only when the condition goes
	/// from false to true.
	/// </summary>
	private bool _wasComplete;
	/// <summary>
	/// Seconds left before the highlight starts fading. A negative value means idle.
	/// </summary>
	private float _showCompleteTicker;

	private RectTransform _rectTransform;

	/// <summary>
	/// Establishes the reference, and passes the relevant sprites.
	/// </summary>
	public void Init(Data.Climate.ClimateCondition condition, Sprite pipIcon)
	{
		_rectTransform = GetComponent<RectTransform>();

		_condition = condition;
		Icon.sprite = condition.icon;
		PipIcon.sprite = pipIcon;

		CompleteIcon.enabled  = false;
		_wasComplete = false;
		var completeHighlightColour = CompleteHighlight.color;
		// The highlight keeps its colour but starts fully transparent.
		CompleteHighlight.color = completeHighlightColour.WithAlpha(0f);
		ShowHighlight(true);
		// The tooltip title is the string stored under the condition's effect key with ".Tooltip"
		// appended.
		_popupTitle = MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault(
			condition.effectStringKey + ".Tooltip");

		UpdatePopupText();
	}

	private void Update()
	{
		bool evaluation = _condition.Evaluate(MonoSingleton<Controller.GameController>.Instance.GameState.climateState);

		if (!_wasComplete && evaluation)
		{
			CompleteHighlight.color = Color.white;
			_showCompleteTicker = 3f;
		}

		CompleteIcon.enabled = evaluation;
		Icon.color = evaluation ? new Color(.2f, .2f, .2f) : Color.white;
		_wasComplete = evaluation;
		// The fade starts only on the frame the ticker crosses below zero. For example, 0.01 minus
		// a delta of 0.016 gives -0.006 and triggers it, and after that the check fails. Because
		// the field starts at 0, the first frame also fires one fade on the already transparent
		// highlight.
		if (_showCompleteTicker >= 0f)
		{
			_showCompleteTicker -= Time.deltaTime;
			if (_showCompleteTicker < 0f)
			{
				CompleteHighlight.DOFade(0f, 1f);
			}
		}
	}

	private string _popupTitle;
	private string _popupRequirements;

	private void UpdatePopupText()
	{
		var text = "";
		// Each threshold gets its own line with a trailing newline, coloured by whether that
		// single threshold currently holds.
		foreach (var threshold in _condition.requiredThresholds)
		{
			string b = threshold.GetStringForm();
			if (threshold.Evaluate(MonoSingleton<Controller.GameController>.Instance.GameState.climateState))
				b = SurroundWithColor(b, MonoSingleton<ColorHandler>.Instance.IdealBarColor);
			else
				b = SurroundWithColor(b, MonoSingleton<ColorHandler>.Instance.PoorBarColor);

			b += "\n";
			text += b;
		}

		if (_condition.resourceRewardWhenCompleted > 0)
		{
			// The reward template is formatted with one argument: a sprite tag followed by the
			// reward amount.
			string b = string.Format(
				MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault("Climate.ExtraStrings.Reward"),
				"<sprite name=\"resourcesTextSprite\" tint=1>" + _condition.resourceRewardWhenCompleted);
			if (MonoSingleton<Controller.GameController>.Instance.GameState.climateState.ClimateBlackboard.paidOutThresholds.Contains(_condition.keyWhenTrue))
				b = "<s>" + b + "</s>";

			text += b + "\n";
		}

		_popupRequirements = text;
	}

	private string SurroundWithColor(string s, UnityEngine.Color c)
	{
		string hex = c.ToHex();
		return "<color=#" + hex + ">" + s + "</color>";
	}

	public void ShowHighlight(bool show)
	{
		Outline.enabled = show;
	}

	public void SetHighlightColor(Color color)
	{
		Outline.color = color;
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		base.OnPointerEnter(eventData);

		// The active panel keeps its current outline colour on hover. Other panels take the hover
		// colour.
		if (MonoSingleton<View.Handlers.ClimateInterfaceHandler>.Instance.ActiveThresholdPanel != this)
		{
			SetHighlightColor(HoverColour);
		}
		
		// Rebuilt on every enter so the threshold colours and the struck-through reward reflect
		// the current state.
		UpdatePopupText();
		
		// The popup anchor is offset half the panel's screen-space width to the right and half its
		// height down. It is then lowered by 10 times the magnitude of the canvas scaler's scale.
		MonoSingleton<View.Handlers.UIHandler>.Instance.hoverPopup.ShowAtPosition(
			transform.position + new Vector3(
				_rectTransform.GetScreenSpaceWidth(MonoSingleton<View.Handlers.UIHandler>.Instance.uiCanvas) * .5f,
				-_rectTransform.GetScreenSpaceHeight(MonoSingleton<View.Handlers.UIHandler>.Instance.uiCanvas) * .5f)
			- new Vector3(0f,
				10f * MonoSingleton<View.Handlers.UIHandler>.Instance.canvasScaler.GetComponent<RectTransform>().localScale
					.magnitude
			),
			_popupTitle + "\n" + _popupRequirements);
	}

	public override void OnPointerExit(PointerEventData eventData)
	{
		base.OnPointerExit(null);
		// In touch mode, the pointer leaving neither hides the popup nor resets the outline or
		// filters.
		if (MonoSingleton<View.Handlers.Selection.SelectionHandler>.Instance.IsInTouchMode)
		{
			return;
		}
		
		OnPointerExitFunctions();
	}

	protected override void OnPointerExitFunctions()
	{
		SetHighlightColor(InactiveColour);
		MonoSingleton<View.Handlers.UIHandler>.Instance.hoverPopup.Hide();

		MonoSingleton<View.Handlers.ClimateInterfaceHandler>.Instance.ClearAllThresholdFilters();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
	}
}
