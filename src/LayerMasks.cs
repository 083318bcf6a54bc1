/*
 * Named bit masks for the project's layers, one bit per layer index. CollisionMatrix pairs each
 * named layer with a mask, and every one of those is ALL_LAYERS, so each includes all layers.
 */
using UnityEngine;

public static class LayerMasks
{
    /// <summary>
    /// -1 has all 32 bits set, so it matches every layer; 0 matches none.
    /// </summary>
    public static readonly LayerMask ALL_LAYERS = -1;
    public static readonly LayerMask NO_LAYERS = 0;

    /// <summary>
    /// The shift is the layer index, so Water is layer 4 with mask 16, and indices 3, 6, 7 and 13
    /// have no entry. Masks combine by bitwise OR on their int values; for example, Animal with
    /// Draggable gives 524288 | 1048576 = 1572864.
    /// </summary>
    public static readonly LayerMask Default = 1 << 0;
    public static readonly LayerMask TransparentFX = 1 << 1;
    public static readonly LayerMask IgnoreRaycast = 1 << 2;
    public static readonly LayerMask Water = 1 << 4;
    public static readonly LayerMask UI = 1 << 5;
    public static readonly LayerMask PostProcess = 1 << 8;
    public static readonly LayerMask Highlight = 1 << 9;
    public static readonly LayerMask Reflection = 1 << 10;
    public static readonly LayerMask Gameplay = 1 << 11;
    public static readonly LayerMask Landscape = 1 << 12;
    public static readonly LayerMask WaterDetection = 1 << 14;
    public static readonly LayerMask LandDetection = 1 << 15;
    public static readonly LayerMask Indicators = 1 << 16;
    public static readonly LayerMask Skyscraper = 1 << 17;       // Buildings that should be on top of clouds
    public static readonly LayerMask ActivatableBuilidng = 1 << 18;  // Layer for buildings that players can click to activate building object
    /// <summary>
    /// Layer 19, so the mask value is 524288.
    /// </summary>
    public static readonly LayerMask Animal = 1 << 19;
    public static readonly LayerMask Draggable = 1 << 20;
    public static readonly LayerMask Maintainer = 1 << 21;
}

public static class CollisionMatrix
{
    /// <summary>
    /// The same two values as in LayerMasks, declared again here.
    /// </summary>
    public static readonly LayerMask ALL_LAYERS = -1;
    public static readonly LayerMask NO_LAYERS = 0;
    
    /// <summary>
    /// Each name pairs with the LayerMasks entry of the same layer, so a lookup by layer name finds
    /// its mask here.
    /// </summary>
    public static readonly LayerMask DefaultCollisionMask = ALL_LAYERS;
    public static readonly LayerMask TransparentFXCollisionMask = ALL_LAYERS;
    public static readonly LayerMask IgnoreRaycastCollisionMask = ALL_LAYERS;
    public static readonly LayerMask WaterCollisionMask = ALL_LAYERS;
    public static readonly LayerMask UICollisionMask = ALL_LAYERS;
    public static readonly LayerMask PostProcessCollisionMask = ALL_LAYERS;
    public static readonly LayerMask HighlightCollisionMask = ALL_LAYERS;
    public static readonly LayerMask ReflectionCollisionMask = ALL_LAYERS;
    public static readonly LayerMask GameplayCollisionMask = ALL_LAYERS;
    public static readonly LayerMask LandscapeCollisionMask = ALL_LAYERS;
    public static readonly LayerMask WaterDetectionCollisionMask = ALL_LAYERS;
    public static readonly LayerMask LandDetectionCollisionMask = ALL_LAYERS;
    public static readonly LayerMask IndicatorsCollisionMask = ALL_LAYERS;
    public static readonly LayerMask SkyscraperCollisionMask = ALL_LAYERS;
    public static readonly LayerMask ActivatableBuilidngCollisionMask = ALL_LAYERS;
    public static readonly LayerMask AnimalCollisionMask = ALL_LAYERS;
    public static readonly LayerMask DraggableCollisionMask = ALL_LAYERS;
    public static readonly LayerMask MaintainerCollisionMask = ALL_LAYERS;
}
