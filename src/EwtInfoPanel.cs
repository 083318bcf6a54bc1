/*
 * Applies per-language text overrides each time the panel is shown. Awake records the designed
 * title and description font sizes. OnShow restores those sizes and zero line spacing, then
 * applies every override entry whose language matches the current one.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using RenmeVia;
using UnityEngine;
using Settings;
using TMPro;
using Utils;
using Utils.UiAnimation.Interfaces;

public class EwtInfoPanel : MonoBehaviour, IOnShow
{
    [SerializeField]
    private GameObject titleObject;
    [SerializeField]
    private GameObject descriptionObject;
    [SerializeField] 
    private List<Settings.FontSettings.TextLocaleOverride> overrideTextLocale = new List<Settings.FontSettings.TextLocaleOverride>();
    
    private float _defaultTitleSize;
    private float _defaultDescriptionSize;
    
    private void Awake()
    {
        var title = titleObject.GetComponent<TextMeshProUGUI>();
        var description = descriptionObject.GetComponent<TextMeshProUGUI>();
        // Captured once, before any override, so each OnShow starts from the designed sizes rather
        // than a previous language's.
        _defaultTitleSize = title.fontSize;
        _defaultDescriptionSize = description.fontSize;
    }

    public void OnShow()
    {
        var stringsController = MonoSingleton<Controller.StringsController>.Instance;

        var title = titleObject.GetComponent<TextMeshProUGUI>();
        var description = descriptionObject.GetComponent<TextMeshProUGUI>();
        
        title.fontSize = _defaultTitleSize;
        description.fontSize = _defaultDescriptionSize;
        description.lineSpacing = 0f;
        
        // Entries are applied in list order, so when several match the language, the last enabled
        // one wins for each setting. Disabled settings keep the default.
        foreach (var overrideTextLocale in overrideTextLocale)
        {
            if (overrideTextLocale.language != stringsController.CurrentLanguage)
                continue;

            //--------------- Override Title Size ------------------
            if (overrideTextLocale.enableTitleSizeOverride)
            {
                title.fontSize = overrideTextLocale.overrideTitleSize;
            }
            
            //--------------- Override Description Size ------------------
            if (overrideTextLocale.enableFontSizeOverride)
            {
                description.fontSize = overrideTextLocale.overrideFontSize;
            }

            //--------------- Override Description LineSpacing ------------------
            if (overrideTextLocale.enableFontLineSpacingOverride)
            {
                description.lineSpacing = overrideTextLocale.overrideLineSpacing;
            }
        }
    }
}
