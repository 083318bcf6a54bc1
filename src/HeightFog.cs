/*
 * Post-processing settings for a height fog effect, drawn by HeightFogRenderer before transparent
 * objects, listed under Custom/Height Fog and allowed in the scene view.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(HeightFogRenderer), PostProcessEvent.BeforeTransparent, "Custom/Height Fog", true)]
public sealed class HeightFog : PostProcessEffectSettings
{
    [Range(0f, 1f)]
    public FloatParameter opacity = new FloatParameter();
    public ColorParameter color = new ColorParameter();
    public TextureParameter fogTexture = new TextureParameter();
    /// <summary>
    /// The renderer packs each tiling and speed pair into one vector per texture.
    /// </summary>
    public Vector2Parameter fogTiling = new Vector2Parameter();
    public Vector2Parameter fogSpeed = new Vector2Parameter();
    public TextureParameter distortTexture = new TextureParameter();
    public Vector2Parameter distortTiling = new Vector2Parameter();
    public Vector2Parameter distortSpeed = new Vector2Parameter();
    public FloatParameter distortStrength = new FloatParameter();
}
