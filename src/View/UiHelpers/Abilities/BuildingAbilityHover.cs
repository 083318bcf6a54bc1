/*
 * Shows a floating tooltip for one building power. Create builds the ability through
 * AbilityFactory, fills the title, description and cost texts, then replays the entry animation.
 * Update keeps the tooltip pinned over the building on screen each frame. Hide plays the exit
 * animation and destroys the object half a second later. Position tracking only begins once Create
 * has set a target building.
 */
using Controller;
using DG.Tweening;
using Global;
using Model.Abilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;
using View.Handlers;
using View.Handlers.Selection;
using View.Buildings;

namespace View.UiHelpers.Abilities {
public class BuildingAbilityHover : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private TextMeshProUGUI costText;

    [SerializeField] private UiTweener hover;

    private Ability _ability;
    private Camera _mainCam;
    private ViewBuilding _targetBuilding;
    
    private StringsController stringsController;

    public Ability Ability { get => _ability; }

    void Awake() 
    {
        // Cached here so Create can call SetUpFont on it, while the title string in Create is
        // still read through the singleton directly.
        stringsController = MonoSingleton<StringsController>.Instance;
    }


    public void Create(ViewBuilding targetBuilding, Model.Power power)
    {
        _ability =  AbilityFactory.CreateAbility(power, targetBuilding);
        _mainCam = Camera.main;
        _targetBuilding = targetBuilding;
        titleText.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault("Power.Title");
        descriptionText.text = _ability.GetDescription();
        // The cost is prefixed with an inline TextMeshPro sprite tag. In zen mode the whole text
        // is blanked below, after the fonts are set up.
        costText.text = "<sprite name=resourcesTextSprite>" + _ability.Data.Cost.ToString();

        titleText = stringsController.SetUpFont(titleText, true);
        descriptionText = stringsController.SetUpFont(descriptionText, true);
        costText = stringsController.SetUpFont(costText, true);

        if (MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.enableZenMode)
        {
            costText.text = "";
        }

        // Hiding before showing resets the tweener, so Show replays its entry animation even when
        // the tooltip was already visible.
        hover.Hide(true, true);
        hover.Show();
    }

    private void Update()
    {
        // Update tween position
        if (_targetBuilding != null)
        {
            // Camera.main can be null for a while, so it is fetched again each frame until one
            // exists.
            if (_mainCam == null)
            {
                _mainCam = Camera.main;
            }

            if (_mainCam != null)
            {
                // Uses the building's ability anchor when it has one, otherwise its centre. The
                // world point is projected into screen space because this UI element is placed by
                // screen position.
                transform.position = _mainCam.WorldToScreenPoint(
                    _targetBuilding.abilityAnchor != null 
                        ? _targetBuilding.abilityAnchor.position
                        : _targetBuilding.GetCentre()
                );
            }
        }
    }

    public void Hide()
    {
        hover.Hide(false, false);
        // The 0.5 second delay leaves time for the hide animation to play before the object is
        // removed.
        Destroy(gameObject, 0.5f);
    }
    }}
