// Stand-in for Post Processing v2 (UnityEngine.Rendering.PostProcessing): volumes, profiles, effect settings and their parameters keep their values; no effect is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent { BeforeTransparent = 0, BeforeStack = 1, AfterStack = 2 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PostProcessAttribute : Attribute
    {
        public readonly Type renderer;
        public readonly PostProcessEvent eventType;
        public readonly string menuItem;
        public readonly bool allowInSceneView;

        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
        {
            this.renderer = renderer;
            this.eventType = eventType;
            this.menuItem = menuItem;
            this.allowInSceneView = allowInSceneView;
        }
    }

    [Serializable]
    public class ParameterOverride<T>
    {
        public T value;

        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed class ColorParameter : ParameterOverride<Color> { }
    [Serializable] public sealed class Vector2Parameter : ParameterOverride<Vector2> { }
    [Serializable] public sealed class TextureParameter : ParameterOverride<Texture> { }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }

    [Serializable] public sealed class Bloom : PostProcessEffectSettings { }
    [Serializable] public sealed class Vignette : PostProcessEffectSettings { }
    [Serializable] public sealed class ColorGrading : PostProcessEffectSettings { }
    [Serializable] public sealed class ChromaticAberration : PostProcessEffectSettings { }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            // Uses an "is" test, so a subclass of T also matches, unlike Post Processing v2, which
            // only matches settings whose exact type is T.
            foreach (var s in settings)
                if (s is T t) { outSetting = t; return true; }
            outSetting = null;
            return false;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        [Range(0f, 1f)] public float weight = 1f;

        /// <summary>
        /// Returns the profile exactly as it was set, unlike Post Processing v2, where reading
        /// profile makes a per-volume copy of sharedProfile.
        /// </summary>
        public PostProcessProfile profile { get; set; }
    }

    public sealed class PropertySheet
    {
        public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();
    }

    public sealed class PropertySheetFactory
    {
        readonly Dictionary<Shader, PropertySheet> m_Sheets = new Dictionary<Shader, PropertySheet>();

        public PropertySheet Get(Shader shader)
        {
            if (!m_Sheets.TryGetValue(shader, out var sheet)) m_Sheets[shader] = sheet = new PropertySheet();
            return sheet;
        }
    }

    public sealed class PostProcessRenderContext
    {
        public Camera camera { get; set; }
        public UnityEngine.Rendering.CommandBuffer command { get; set; } = new UnityEngine.Rendering.CommandBuffer();
        public UnityEngine.Rendering.RenderTargetIdentifier source { get; set; }
        public UnityEngine.Rendering.RenderTargetIdentifier destination { get; set; }
        public PropertySheetFactory propertySheets { get; } = new PropertySheetFactory();
    }

    public abstract class PostProcessEffectRenderer<T> where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }

        public virtual DepthTextureMode GetCameraFlags() => DepthTextureMode.None;

        public abstract void Render(PostProcessRenderContext context);
    }

    /// <summary>Post-processing draw helpers; nothing is drawn.</summary>
    public static class RuntimeUtilities
    {
        public static void BlitFullscreenTriangle(UnityEngine.Rendering.CommandBuffer cmd, UnityEngine.Rendering.RenderTargetIdentifier source,
            UnityEngine.Rendering.RenderTargetIdentifier destination, PropertySheet propertySheet, int pass) { }
    }
}
