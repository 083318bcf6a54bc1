/*
 * Builds one UI row for an animal need. The row has a localized label, colored bands for the
 * need's thresholds, an indicator at the current value and a highlight frame over the band for the
 * current state. Populate fills everything and must run before UpdateNeed, which reuses the stored
 * need and the band lookups built by InitializeThresholds to move the indicator and the highlight.
 * Icons for the tiles, animals or climate parameter the need depends on go into one shared
 * container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Controller;
using Data;
using Extensions;
using Framework;
using Global;
using Model;
using RenmeVia.PlatformHandlers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using View.UiHelpers;

public class NeedsTile : MonoBehaviour
{
    [SerializeField] private GameObject labelObject;
    [SerializeField] private Transform thresholdsContainer;
    [SerializeField] private Transform typesContainer;
    [SerializeField] private GameObject thresholdPrefab;
    [SerializeField] private Color[] thresholdColors;
    [SerializeField] private RectTransform indicator;
    [SerializeField] private RectTransform highlightHolder;
    [SerializeField] private Image highlightBorder;
    [SerializeField] private GameObject typesIconPrefab;

    /// <summary>
    /// Upper end of the need's value range; values and threshold bounds are divided by it to get
    /// 0..1 positions along the bar.
    /// </summary>
    private float thresholdRangeMax;
    private AnimalNeed _need;
    /// <summary>
    /// Map each threshold to its instantiated band and that band's image, so UpdateThresholds can
    /// place the highlight without searching the container.
    /// </summary>
    private Dictionary<AnimalNeed.Threshold, RectTransform> _thresholdDict;
    private Dictionary<AnimalNeed.Threshold, Image> _imageDict;
    private List<Sprite> _tileSprites;
    TextMeshProUGUI _label;

    public void Populate(AnimalNeed need, float value, AnimalNeed.State state)
    {
        _need = need;
        thresholdRangeMax = need.GetThresholdRangeMax();

        // The label component is looked up once and kept across repeated Populate calls.
        if (!_label)
        {
            _label = labelObject.GetComponent<TextMeshProUGUI>();
        }

        var fontLookup = _label.gameObject.GetComponent<FontLookup>();
        fontLookup.InitBaseFontType();
        _label.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault("Ui.Animals.Needs." + need.type.ToString());
        _label = MonoSingleton<StringsController>.Instance.SetUpFont(_label);

        // A value of 30 with a range max of 60 puts the indicator halfway along the bar; values
        // past the range are clamped to the end.
        indicator.NormalizedPosition(Mathf.Clamp01(value / thresholdRangeMax), 0);

        InitializeThresholds(need, state);
        // Each of these three calls clears the shared icon container only when its own requirement
        // flag is set, so if several flags are set, the last call to run decides which icons stay.
        UpdateTileIcons(need);
        UpdateAnimalsIcons(need);
        UpdateClimateIcons(need);
        UpdateLayoutForLanguage();
    }

    public void UpdateNeed(AnimalGroup animalGroup)
    {
        UpdateThresholds(animalGroup, _need);
    }

    private void UpdateThresholds(AnimalGroup animalGroup, AnimalNeed need)
    {
        var value = animalGroup.GetCurrentNeedValue(need);
        indicator.NormalizedPosition(Mathf.Clamp01(value / thresholdRangeMax), 0);
        
        // If several thresholds share the current state, the highlight ends up on the last of
        // them.
        foreach (var threshold in need.thresholds)
        {
            if (animalGroup.GetCurrentNeedState(need) == threshold.state)
            {
                var thresholdRectTransform = _thresholdDict[threshold];
                var thresholdImage = _imageDict[threshold];
                
                highlightHolder.transform.position = thresholdRectTransform.position;
                highlightHolder.SetLocalWidth(thresholdRectTransform.GetLocalWidth());
                highlightHolder.SetLocalHeight(thresholdRectTransform.GetLocalHeight());
                highlightBorder.color = Color.Lerp(Color.white, thresholdImage.color, 0.5f);
            }
        }
    }

    private void InitializeThresholds(AnimalNeed need, AnimalNeed.State state)
    {
        thresholdsContainer.DestroyChildren();
        // The lookups are rebuilt on each call because the old bands were just destroyed; Add
        // throws if the same threshold object appears twice in need.thresholds.
        _thresholdDict = new Dictionary<AnimalNeed.Threshold, RectTransform>(3);
        _imageDict = new Dictionary<AnimalNeed.Threshold, Image>(3);

        for (int i = 0; i < need.thresholds.Length; i++)
        {
            var threshold = need.thresholds[i];
            var thresholdStart = threshold.GetAdjustedStart(need);
            var thresholdEnd = threshold.GetAdjustedEnd(need);
            
            var thresholdObject = Instantiate(thresholdPrefab, thresholdsContainer);
            var thresholdRectTransform = thresholdObject.GetComponent<RectTransform>();
            _thresholdDict.Add(threshold, thresholdRectTransform);
            
            // Bands are sized by their anchors: a start of 20 and an end of 40 with a max of 60
            // span 1/3 to 2/3 of the container width, inset 2 units at the top and bottom.
            thresholdRectTransform.anchorMin = new Vector2(thresholdStart / thresholdRangeMax, 0);
            thresholdRectTransform.anchorMax = new Vector2(thresholdEnd / thresholdRangeMax, 1);
            thresholdRectTransform.offsetMin = new Vector2(0, 2);
            thresholdRectTransform.offsetMax = new Vector2(0, -2);
            
            var image = thresholdObject.GetComponent<Image>();
            _imageDict.Add(threshold, image);
            image.color = ThresholdColor(threshold.state);
            image.enabled = true;
            
            var text = thresholdObject.GetComponentInChildren<TMP_Text>();
            if (text != null)
            {
                // Only bands before the last one get a label, which shows the boundary with the
                // next band; needs without climate requirements show no labels.
                if (i < need.thresholds.Length - 1 && need.hasClimateRequirements)
                {
                    text.enabled = true;
                    // The end is mapped into display units: an end of 0.5, a minimum display value
                    // of -10 and a maximum of 40 give 0.5 * 50 - 10 = 15.
                    var thresholdValue = Mathf.RoundToInt(thresholdEnd *
                        (need.climateParameter.maxDisplayValue -
                         need.climateParameter.minDisplayValue) +
                        need.climateParameter.minDisplayValue);
                    // Strips rich-text tags, so a unit written as "°<b>C</b>" is shown as "°C".
                    var unit = Regex.Replace(need.climateParameter.unit, "<.*?>", string.Empty);
                    text.text = $"{thresholdValue}{unit}";
                }
                else
                {
                    text.enabled = false;
                }
            }
            
            if (state == threshold.state)
            {
                // The band was just instantiated, so the layout is rebuilt first; this makes the
                // band's position and size final before the highlight copies them.
                LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
                highlightHolder.transform.position = thresholdObject.transform.position;
                highlightHolder.SetLocalWidth(thresholdRectTransform.GetLocalWidth());
                highlightHolder.SetLocalHeight(thresholdRectTransform.GetLocalHeight());
                // The border color is the band color blended halfway toward white.
                highlightBorder.color = Color.Lerp(Color.white, image.color, 0.5f);
            }
        }
    }

    private Color ThresholdColor(AnimalNeed.State state)
    {
        // Only Poor, Adequate and Ideal have colors, at indices 0 to 2 of thresholdColors; any
        // other state throws.
        switch (state)
        {
            case AnimalNeed.State.Poor: return thresholdColors[0];
            case AnimalNeed.State.Adequate: return thresholdColors[1];
            case AnimalNeed.State.Ideal: return thresholdColors[2];
            default: throw new Exception($"Unsupported state {state}");
        }
    }

    private void UpdateTileIcons(AnimalNeed need)
    {
        if (!need.hasTileRequirements)
        {
            return;
        }
        
        typesContainer.DestroyChildren();
        if (_tileSprites == null) _tileSprites = new List<Sprite>(10);
        else _tileSprites.Clear();

        // Set once any mission-relevant tile type or the no-building icon has been added; the
        // height icons do not count toward it.
        bool allRelevant = false;
        
        // A height range entirely below 0 adds the low-ground icon, and one entirely above 0 adds
        // the high-ground icon; a range that spans 0 adds neither.
        if (need.tileHeightRange.Max < 0)
        {
            AddSpriteForResource(Resource.LowGround);
        }
        
        if (need.tileHeightRange.Min > 0)
        {
            AddSpriteForResource(Resource.HighGround);
        }
        
        
        foreach (var type in need.tileTypes)
        {
            if (type.IsRelevantOnCurrentMission())
            {
                AddSpriteForType(type);
                allRelevant = true;
            }
        }
        
        if (need.tileTypesAnyBuildings)
        {
            AddSprite(ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.noBuildingSprite,
                "Ui.HoverPopup.NoBuildings");
            allRelevant = true;
        }
        
        // If nothing relevant to this mission was added, a warning is logged and every listed tile
        // type is added regardless of relevance.
        if (!allRelevant)
        {
            Debug.LogWarning($"Need on animal might be missing necessary types on this map");
            foreach (var type in need.tileTypes)
            {
                AddSpriteForType(type);
            }
        }
        return;

        void AddSpriteForType(Model.Type type)
        {
            var sprite = ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetSpriteForType(type);
            // Types with no sprite are left out; the hover name comes from the IconHover on the
            // type's object.
            if (sprite != null)
            {
                AddSprite(sprite, ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance
                    .GetObjectForType(type).GetComponent<IconHover>().nameKey);
            }
        }
        
        void AddSpriteForResource(Resource resource)
        {
            var icon = ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetIconForResource(resource);
            AddSprite(icon.sprite, icon.gameObject.GetComponent<IconHover>().nameKey);
        }

        void AddSprite(Sprite sprite, string hoverNameKey)
        {
            // Sprites already shown are skipped, so two types or resources that share a sprite
            // produce a single icon; the Image and IconHover sit on the prefab's first child.
            if (!_tileSprites.Contains(sprite))
            {
                var iconImage = Instantiate(typesIconPrefab, typesContainer).transform.GetChild(0)
                    .GetComponent<Image>();
                iconImage.sprite = sprite;
                var iconHover = iconImage.GetComponent<IconHover>();
                // An empty hover key switches the hover component off instead of leaving it with a
                // blank name.
                if (!string.IsNullOrEmpty(hoverNameKey))
                {
                    iconHover.nameKey = hoverNameKey;
                }
                else
                {
                    iconHover.enabled = false;
                }
                _tileSprites.Add(sprite);
            }
        }
    }
    
    private void UpdateAnimalsIcons(AnimalNeed need)
    {
        if (!need.hasAnimalRequirements)
        {
            return;
        }

        typesContainer.DestroyChildren();
        var missionData = MonoSingleton<CampaignStateManager>.Instance.GameState.MissionData;

        foreach (var animalType in need.animalTypes)
        {
            // Only animal types with a count above 0 in the current mission get an icon.
            if (missionData.animalsPresent.GetDefault(animalType) > 0)
            {
                var iconSprite =
                    ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.GetAnimalIcon(animalType, true);
                if (iconSprite != null)
                {
                    var iconImage = Instantiate(typesIconPrefab, typesContainer).transform.GetChild(0)
                        .GetComponent<Image>();
                    iconImage.sprite = iconSprite;
                    iconImage.maskable = true;
                    iconImage.GetComponent<IconHover>().nameKey = $"Animal.{animalType}.Name";
                }
            }
        }
    }

    private void UpdateClimateIcons(AnimalNeed need)
    {
        if (!need.hasClimateRequirements)
        {
            return;
        }
        
        typesContainer.DestroyChildren();
        
        // A climate need shows a single icon for its climate parameter.
        var iconImage = Instantiate(typesIconPrefab, typesContainer).transform.GetChild(0)
            .GetComponent<Image>();
        iconImage.sprite = need.climateParameter.icon;
        iconImage.maskable = false;
        iconImage.GetComponent<IconHover>().nameKey = "Climate.Parameter." + need.climateParameter.name;
    }
    
    private void UpdateLayoutForLanguage()
    {
        // For Arabic, the label moves to the end of its parent's child order; for every other
        // language it moves to the start.
        if (MonoSingleton<StringsController>.Instance.CurrentLanguage == AvailableLanguages.Arabic)
        {
            labelObject.transform.SetAsLastSibling();
        }
        else
        {
            labelObject.transform.SetAsFirstSibling();
        }
    }
}
