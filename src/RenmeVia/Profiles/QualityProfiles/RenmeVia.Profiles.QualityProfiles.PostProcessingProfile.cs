/*
 * Stores five serialized on/off flags, one per post-processing effect, and exposes them only
 * through ToPostProcessVolumeSettings. That method copies each flag into a plain
 * PostProcessVolumeSettings object. PostProcessingQualityDataSelector keeps the copy and uses it
 * to switch the matching effect on or off on its volume.
 */
using UnityEngine;

namespace RenmeVia.Profiles.QualityProfiles
{
	[CreateAssetMenu(menuName = "Example Studio/Quality/PostProcessingProfile")]
	public class PostProcessingQualityProfile : ScriptableObject
	{
		[SerializeField]
		private bool colorGrading;
		[SerializeField]
		private bool chromaticAberration;
		[SerializeField]
		private bool bloom;
		[SerializeField]
		private bool heightFog;
		[SerializeField]
		private bool vignette;


		/// <summary>
		/// Builds a new object on each call; its bool fields are copies, so later edits to the
		/// asset don't change settings already handed out.
		/// </summary>
		public PostProcessVolumeSettings ToPostProcessVolumeSettings()
		{
			return new PostProcessVolumeSettings()
			{
				BloomSwitch = bloom,
				VignetteSwitch = vignette,
				ColorGradingSwitch = colorGrading,
				ChromaticAberrationSwitch = chromaticAberration,
				HeightFogSwitch = heightFog
			};
		}
	}

	public class PostProcessVolumeSettings
	{
		public bool VignetteSwitch;
		public bool ColorGradingSwitch;
		public bool BloomSwitch;
		public bool ChromaticAberrationSwitch;
		public bool HeightFogSwitch;
	}
}
