// ReSharper disable InconsistentNaming
public static class Layer
{
    /// <summary>
    /// Unity layer indices. Each value must match the layer slot in the project settings. Build
    /// raycast masks with 1 &lt;&lt; Layer.X.
    /// </summary>
    public const int Default = 0;
    public const int TransparentFX = 1;
    public const int IgnoreRaycast = 2;
    public const int Water = 4;
    public const int UI = 5;
    public const int PostProcess = 8;
    public const int Highlight = 9;
    public const int Reflection = 10;
    public const int Gameplay = 11;
    public const int Landscape = 12; // Main layer for landscape
    public const int WaterDetection = 14; // Cell water detection
    public const int LandDetection = 15; // Cell land detection
    public const int Indicators = 16; // Indicators layer
    public const int Skyscraper = 17; // For surrounding objects
    public const int ActivatableBuilidng = 18; // For activatable buildngs that we hit with raycast
    public const int Animal = 19; // So we can avoid colliding with odd animal colliders
    public const int Draggable = 20;
    public const int Maintainer = 21;
}
// ReSharper restore InconsistentNaming

public enum LayerName
{
    /// <summary>
    /// Mirrors the Layer constants so a layer can be picked in serialized fields. A new layer needs
    /// an entry in both.
    /// </summary>
    Default = Layer.Default, 
    TransparentFX = Layer.TransparentFX, 
    IgnoreRaycast = Layer.IgnoreRaycast, 
    Water = Layer.Water, 
    UI = Layer.UI,
    PostProcess = Layer.PostProcess,
    Highlight = Layer.Highlight,
    Reflection = Layer.Reflection,
    Gameplay = Layer.Gameplay,
    Landscape = Layer.Landscape, // Main layer for landscape
    WaterDetection = Layer.WaterDetection, // Cell water detection
    LandDetection = Layer.LandDetection, // Cell land detection
    Indicators = Layer.Indicators, // Indicators layer
    Skyscraper = Layer.Skyscraper, // For surrounding objects
    ActivatableBuilidng = Layer.ActivatableBuilidng, // For activatable buildngs that we hit with raycast
    Animal = Layer.Animal, // so we can avoid colliding with odd animal colliders
    Draggable = Layer.Draggable,
    Maintainer = Layer.Maintainer
}
