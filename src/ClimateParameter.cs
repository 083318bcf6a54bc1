using Framework;
using UnityEngine;

/// <summary>
/// A climate parameter that could affect animal behaviour and/or visuals
/// </summary>
[CreateAssetMenu(fileName = "Climate Parameter", menuName = "Scriptable Enum/Climate Parameter")]
public class ClimateParameter : ScriptableEnum
{
    /// <summary>
    /// The minimum value of the parameter as it is meant to be displayed to player
    /// Used when showing the climate graph
    /// </summary>
    public int minDisplayValue;

    /// <summary>
    /// The maximum value of the parameter as it is meant to be displayed to player
    /// Used when showing the climate graph
    /// </summary>
    public int maxDisplayValue;

    /// <summary>
    /// Unit to use when displaying the parameter's value
    /// </summary>
    public string unit;

    /// <summary>
    /// Icon that is used when clicked
    /// </summary>
    public Sprite icon;

    /// <summary>
    /// Color used when displaying the parameter's value
    /// </summary>
    public Color displayColor;

    /// <summary>
    /// Color used when indicating the parameter still needs to be configured
    /// </summary>
    public Color previewColor;
    
    /// <summary>
    /// What is the key of the string that needs to be displayed when showing this parameter's name
    /// </summary>
    public string displayNameKey;

    #region ### Static accessors to avoid hard-coded values for ScriptableEnum ###

    /// <summary>
    /// Cached on first use; every accessor stays null until the lookup finds a value.
    /// </summary>
    protected static ClimateParameter[] __allClimateParameters;

    /// <summary>
    /// Returns all climate parameters
    /// </summary>
    public static ClimateParameter[] AllClimateParameters
    { 
        get
        {
            // Filled only once, so assets added after the first call do not appear in this list.
            if (__allClimateParameters == null) 
            {
                __allClimateParameters = GetValues<ClimateParameter>();
            }
            return __allClimateParameters;
        }
    }
 
    /// <summary>
    /// Each accessor finds its value by a fixed name, which must match the asset's name in
    /// ScriptableEnum; renaming the asset breaks the lookup.
    /// </summary>
    protected static ClimateParameter __geologicalStability;

    public static ClimateParameter GeologicalStability
    { 
        get
        {
            // A null result is not cached, so the lookup runs again on every access until it finds
            // a value.
            if (__geologicalStability == null) 
            {
                __geologicalStability = GetValue<ClimateParameter>("GeologicalStability");
            }
            return __geologicalStability;
        }
    }
 
    protected static ClimateParameter __humidity;

    public static ClimateParameter Humidity
    { 
        get
        {
            if (__humidity == null) 
            {
                __humidity = GetValue<ClimateParameter>("Humidity");
            }
            return __humidity;
        }
    }
 
    protected static ClimateParameter __radioactivity;

    public static ClimateParameter Radioactivity
    { 
        get
        {
            if (__radioactivity == null) 
            {
                __radioactivity = GetValue<ClimateParameter>("Radioactivity");
            }
            return __radioactivity;
        }
    }
 
    protected static ClimateParameter __temperature;

    public static ClimateParameter Temperature
    { 
        get
        {
            if (__temperature == null) 
            {
                __temperature = GetValue<ClimateParameter>("Temperature");
            }
            return __temperature;
        }
    }
 
    protected static ClimateParameter __toxicity;

    public static ClimateParameter Toxicity
    { 
        get
        {
            if (__toxicity == null) 
            {
                __toxicity = GetValue<ClimateParameter>("Toxicity");
            }
            return __toxicity;
        }
    }

    #endregion
}
