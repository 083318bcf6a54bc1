/*
 * Asset fields mirror Unity QualitySettings and Graphics values, and QualityProfileDataSelector
 * writes each one straight into the engine. MasterTextureLimit feeds globalTextureMipmapLimit,
 * where 0 is full texture size and each step up halves both dimensions.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace RenmeVia.Profiles.QualityProfiles
{
	[CreateAssetMenu(menuName = "Example Studio/Quality/QualitySettings")]
	public class QualitySettingsProfile : ScriptableObject
	{
		public AnisotropicFiltering AnisotropicFiltering;
		public bool RealtimeReflectionProbes;
		public ShadowResolution ShadowResolution;
		public ShadowQuality ShadowQuality;
		public int MasterTextureLimit;
		public GraphicsTier GraphicsTier;
	}
}
