/*
 * ScriptableObject profile asset with no fields, creatable from the editor menu.
 */
using UnityEngine;

namespace RenmeVia.Profiles.QualityProfiles
{
	[CreateAssetMenu(menuName = "Example Studio/Quality/GrassQualityProfile")]
	public class GrassQualityProfile : ScriptableObject
	{
	}
}
