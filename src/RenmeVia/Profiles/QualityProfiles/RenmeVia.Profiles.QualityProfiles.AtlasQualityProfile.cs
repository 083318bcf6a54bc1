/*
 * ScriptableObject asset holding one integer atlas size, creatable from the editor menu.
 */
using UnityEngine;

namespace RenmeVia.Profiles.QualityProfiles
{
	[CreateAssetMenu(menuName = "Example Studio/Quality/AtlasQualityProfile")]
	public class AtlasQualityProfile : ScriptableObject
	{
		public int atlasSize;
	}
}
