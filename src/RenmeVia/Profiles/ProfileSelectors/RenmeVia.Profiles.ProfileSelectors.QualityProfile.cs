/*
 * MonoBehaviour selectors that take the quality profile chosen by the shared DataProfileSelector
 * base and push it into the engine. Each class closes the base over one profile, rules, container
 * and selector set, and overrides ApplyProfile with that profile's side effects. These include
 * setting the camera controller's zoom limit, removing the HBAO component, toggling
 * post-processing effects on a child volume, and writing global QualitySettings and Graphics tier
 * values. Only the post-processing selector keeps state between calls: the volume found in Awake
 * and the last converted settings.
 */
using BitCode.Profiles;
using RenmeVia.Profiles.ProfileImplementations;
using RenmeVia.Profiles.QualityProfiles;
using UnityEngine;
using Utils;

namespace RenmeVia.Profiles.ProfileSelectors
{
	public class AtlasProfileDataSelector : DataProfileSelector<AtlasQualityProfile, AtlasProfileRules, AtlasProfileRulesContainer, AtlasQualitySelector>
	{
		public override void ApplyProfile(AtlasQualityProfile newProfile)
		{
			
		}
	}
	
	public class CameraMaxZoomProfileSelector : DataProfileSelector<CameraMaxZoomProfile, CameraMaxZoomRules, CameraMaxZoomContainer, CameraMaxZoomSelector>
	{
		/// <summary>
		/// Writes the profile's integer zoom into the CameraController singleton's maxOrthoSize;
		/// the log line prints the asset and the value first.
		/// </summary>
		public override void ApplyProfile(CameraMaxZoomProfile newProfile)
		{
			Debug.Log($"Setting camera max ortho size to {newProfile} {newProfile.maxZoom}".Cyan().Bold());
			MonoSingleton<CameraController>.Instance.maxOrthoSize = newProfile.maxZoom;
		}
	}
	
	public class CameraProfileSelector : DataProfileSelector<CameraRulesProfile, CameraRules, CameraRulesContainer, CameraRulesSelector>
	{
		public override void ApplyProfile(CameraRulesProfile newProfile)
		{
			// Enabling leaves the scene as it is. Disabling is one-way here: the component is
			// destroyed and nothing in this method adds it back if a later profile enables HBAO.
			if(newProfile.HBAOEnabled)
			{
				return;
			}
			
			var hbaoComponent = GetComponent<HorizonBasedAmbientOcclusion.HBAO>();
			
			if (hbaoComponent != null)
			{
				// Unloads the shader asset the component points at, then destroys the component on
				// this same GameObject; both steps are skipped when no HBAO component is attached.
				if (hbaoComponent.hbaoShader != null) Resources.UnloadAsset(hbaoComponent.hbaoShader);
				Destroy(hbaoComponent);
			}

		}
	}
	
	public class GrassQualityProfileDataSelector : DataProfileSelector<GrassQualityProfile, GrassQualityProfileRules, GrassQualityProfileRulesContainer, GrassQualitySelector>
	{
		public override void ApplyProfile(GrassQualityProfile newProfile)
		{
		}
	}
	
	public class PostProcessingQualityDataSelector : DataProfileSelector<PostProcessingQualityProfile, PostProcessingRules, PostProcessingProfileRulesContainer, PostProcessingQualitySelector>
	{
		/// <summary>
		/// Found once in Awake, from this object or its children; stays null if none exists, and
		/// SetProfile then logs and does nothing.
		/// </summary>
		private UnityEngine.Rendering.PostProcessing.PostProcessVolume postProcessVolume;
		
		/// <summary>
		/// Converted copy of the most recently applied profile; SetProfile and LogProfileInfo read
		/// it.
		/// </summary>
		private PostProcessVolumeSettings postProcessingVolumeSettings;
		
		/// <summary>
		/// The volume is looked up before base.Awake runs, so it is already assigned if the base's
		/// Awake leads to ApplyProfile.
		/// </summary>
		protected override void Awake()
		{
			postProcessVolume = GetComponentInChildren<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
			
			base.Awake();
		}
		
		public override void ApplyProfile(PostProcessingQualityProfile newProfile)
		{
			// Converts the asset's private flags into a new settings object, then pushes them to
			// the volume right away.
			postProcessingVolumeSettings = newProfile.ToPostProcessVolumeSettings();
			
			SetProfile();
		}

		private void SetProfile()
		{
			// Both guards log and return without touching the volume, so a missing volume or
			// settings object leaves every effect as it was.
			if (postProcessVolume == null)
			{
				Debug.LogError($"PostProcessingQualityDataSelector Unable to find post processing volume");
				return;
			}

			if (postProcessingVolumeSettings == null)
			{
				Debug.LogError($"PostProcessingQualityDataSelector was unable to set a post processing profile, something went wrong in the Selector, no profile found");
				return;
			}
			
			// In the PostProcessing stack, reading volume.profile gives this volume its own
			// instance of the shared profile, so the toggles below affect this volume rather than
			// the shared asset. Each effect is switched only if the profile contains that settings
			// type; absent effects are skipped silently.
			if (postProcessVolume.profile.TryGetSettings<UnityEngine.Rendering.PostProcessing.Vignette>(
				    out var vignette))
			{
				vignette.active = postProcessingVolumeSettings.VignetteSwitch;
			}
			
			if (postProcessVolume.profile.TryGetSettings<UnityEngine.Rendering.PostProcessing.ColorGrading>(
				    out var colorGrading))
			{
				colorGrading.active = postProcessingVolumeSettings.ColorGradingSwitch;
			}

			if (postProcessVolume.profile.TryGetSettings<UnityEngine.Rendering.PostProcessing.Bloom>(
				    out var bloom))
			{
				bloom.active = postProcessingVolumeSettings.BloomSwitch;
			}

			if (postProcessVolume.profile.TryGetSettings<UnityEngine.Rendering.PostProcessing.ChromaticAberration>(
				    out var chromaticAberration))
			{
				chromaticAberration.active = postProcessingVolumeSettings.ChromaticAberrationSwitch;
			}

			if (postProcessVolume.profile.TryGetSettings<HeightFog>(
				    out var heightFog))
			{
				heightFog.active = postProcessingVolumeSettings.HeightFogSwitch;
			}
		}

		/// <summary>
		/// Requires postProcessingVolumeSettings to be set by an earlier ApplyProfile; called
		/// before that, it throws on the first read.
		/// </summary>
		private void LogProfileInfo()
		{
			Debug.Log($"Platform Post processing for Vignette {postProcessingVolumeSettings.VignetteSwitch}");
			Debug.Log($"Platform Post processing for colorGrading {postProcessingVolumeSettings.ColorGradingSwitch}");
			Debug.Log($"Platform Post processing for bloom {postProcessingVolumeSettings.BloomSwitch}");
			Debug.Log($"Platform Post processing for chromaticAberration {postProcessingVolumeSettings.ChromaticAberrationSwitch}");
			Debug.Log($"Platform Post processing for heightFog {postProcessingVolumeSettings.HeightFogSwitch}");
		}
	}
	
	[System.Serializable]
	public class QualityProfileDataSelector : DataProfileSelector<QualitySettingsProfile, QualityRules, QualityRulesContainer, QualitySelector>
	{
		/// <summary>
		/// Writes process-wide engine settings, so they affect every camera, not only this object.
		/// MasterTextureLimit maps to globalTextureMipmapLimit: 0 keeps full-size textures, and 1
		/// drops one mip level, so a 2048×2048 texture is sampled at 1024×1024.
		/// </summary>
		public override void ApplyProfile(QualitySettingsProfile newProfile)
		{
			QualitySettings.anisotropicFiltering = newProfile.AnisotropicFiltering;
			QualitySettings.realtimeReflectionProbes = newProfile.RealtimeReflectionProbes;
			QualitySettings.shadowResolution = newProfile.ShadowResolution;
			QualitySettings.shadows = newProfile.ShadowQuality;
			QualitySettings.globalTextureMipmapLimit = newProfile.MasterTextureLimit;

			Graphics.activeTier = newProfile.GraphicsTier;
		}
	}
}
