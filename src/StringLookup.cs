/*
 * Uses the text component's initial content as a key and replaces it with the localized string,
 * optionally formatted with one argument, then applies the language's font. Awake reads the key
 * and registers with the strings controller, Start does the first substitution, and OnDestroy
 * unregisters. The update methods change the key and substitute again. The first substitution
 * swaps the text reference for the component FontLookup returns, and for Turkish the dotted and
 * dotless i are remapped to suit upper-case and lower-case styles.
 */
using System;
using RenmeVia;
using RenmeVia.PlatformHandlers;
using UnityEngine;
using TMPro;
using View.UiHelpers;
using RTLTMPro;
using Sirenix.OdinInspector;
using Utils;

/// <summary>
/// Added to a gameObject to ensure that the language is loaded in properly
/// These are added on the fly when spawned in by the UI Handler.
/// </summary>
[RequireComponent(typeof(FontLookup))]
[DisallowMultipleComponent]
public class StringLookup : MonoBehaviour
{
    public TextMeshProUGUI text { get; private set; }
    private string formattedArgument = string.Empty;
    private FontLookup fontLookup;
    public FontLookup FontLookup => fontLookup;
    private string key;
    /// <summary>
    /// Stays true until the first substitution, so the text component is replaced only once per
    /// object.
    /// </summary>
    private bool SetRTL = true;

    private Controller.StringsController stringsController;

    /// <summary>
    /// Set only by UpdateKeyWithFormattedString and never cleared, so later UpdateKeyAndRefresh
    /// calls still format the new key with the old argument.
    /// </summary>
    private bool updateWithStringFormat = false;

    private RTLTextMeshPro rtlText;

    private void Awake()
    {
        stringsController = MonoSingleton<Controller.StringsController>.Instance;
        text = GetComponent<TextMeshProUGUI>();
        // The key is whatever text the component holds at Awake, so the label must be authored
        // with its key as its text.
        key = text.text;
        fontLookup = gameObject.GetComponent<FontLookup>();
        stringsController.AddStringLookup(this);
    }
    
    private void Start()
    {
        SubstituteTextAndFont();
    }
    
    public void UpdateKeyAndRefresh(string newKey)
    {
        key = newKey;
        Refresh();
    }

    public void UpdateKeyWithFormattedString(string newKey, string newformattedArgument)
    {
        key = newKey;
        formattedArgument = newformattedArgument;
        updateWithStringFormat = true;
        Refresh();
    }

    public void Refresh()
    {
        // Covers calls that arrive before Awake has set text.
        if (text == null)
        {
            text = GetComponent<TextMeshProUGUI>();
        }

        SubstituteTextAndFont();
    }

    private void SubstituteTextAndFont()
    {
        if (stringsController is null)
        {
            stringsController = MonoSingleton<Controller.StringsController>.Instance;
        }
        
        if(fontLookup == null)
        {
            fontLookup = gameObject.GetComponent<FontLookup>();
        }
        
        var textUpdated = stringsController.GetStringOrDefault(key);
        // An empty argument falls back to the plain lookup. The formatted result is empty if the
        // key is empty.
        if(formattedArgument != string.Empty && updateWithStringFormat)
        {
            textUpdated = GetStringWithFormat();
        }
        
        if (SetRTL)
        {
            // From here on, text refers to the component returned by FontLookup, not the one found
            // in Awake.
            text = fontLookup.ReplaceWithUpdateRTLTextMesh();
            SetRTL = false;
        }
        
        text.text = textUpdated;
        
        // The font and alignment change only when the controller returns a font for the lookup's
        // base font type.
        var fontToBeSetRalrerexFontType = stringsController.GetFontForType(fontLookup.BaseFontType);
        if (fontToBeSetRalrerexFontType != null)
        {
            text.font = fontToBeSetRalrerexFontType;
            fontLookup.UpdateAlignment();
        }
        // Runs last so the remapping acts on the final localized string.
        ReplaceSpecialCharacterForTurkish(text);
    }

    //This method replaces the special characters "I" and "i" when the language is Turkish
    private void ReplaceSpecialCharacterForTurkish(TextMeshProUGUI textMeshProUGUI)
    {
        if (stringsController.CurrentLanguage != AvailableLanguages.Turkish)
        {
            return;
        }

        string textWithReplacedCharacters = textMeshProUGUI.text;
        if (textMeshProUGUI.fontStyle == FontStyles.UpperCase)
        {
            textWithReplacedCharacters = textWithReplacedCharacters.Replace('i', CapitalIDotForTurkish);
            textWithReplacedCharacters = textWithReplacedCharacters.Replace('ı', 'I');
        }
        else if (textMeshProUGUI.fontStyle == FontStyles.LowerCase)
        {
            textWithReplacedCharacters = textWithReplacedCharacters.Replace(CapitalIDotForTurkish, 'i');
            textWithReplacedCharacters = textWithReplacedCharacters.Replace('I', LowerIForTurkish);
        }

        textMeshProUGUI.text = textWithReplacedCharacters;
    }
    
    private void OnDestroy()
    {
        if (stringsController == null)
        {
            return;
        }
        
        stringsController.RemoveStringLookup(this);
    }
    
    /// <summary>
    /// String lookups that are added include a formatted argument for string format.  This is used to essentially allow a label to have a dynamic second piece, such as a mission name of the player.
    /// </summary>
    private string GetStringWithFormat()
    {
        // Returns empty when either the key or the argument is null or empty.
        if(string.IsNullOrEmpty(key) || string.IsNullOrEmpty(formattedArgument))
        {
            return string.Empty;
        }
        var stringToFormat = MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault(key);
        // Only index 0 is supplied, so a template that refers to a higher index makes
        // string.Format throw a FormatException.
        var formattedString = string.Format(stringToFormat,formattedArgument);
        return formattedString;
    }

    private const char CapitalIDotForTurkish = 'İ';
    private const char LowerIForTurkish      = 'ı';

    private static string GetGameObjectPath(Transform transform)
    {
        // Walks up the parents and prepends each name with a slash, giving a path from the root
        // such as "Canvas/Panel/Label".
        string path = transform.name;
        while (transform.parent != null)
        {
            transform = transform.parent;
            path = transform.name + "/" + path;
        }
        return path;
    }
}
