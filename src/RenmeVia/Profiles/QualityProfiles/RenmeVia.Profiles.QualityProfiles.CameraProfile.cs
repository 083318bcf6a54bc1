/*
 * Asset holding one flag; false makes CameraProfileSelector remove the HBAO component.
 */
using UnityEngine;

namespace RenmeVia.Profiles.QualityProfiles
{
	[CreateAssetMenu(menuName = "Example Studio/Quality/CameraProfile")]
	public class CameraRulesProfile : ScriptableObject
	{
		public bool HBAOEnabled;
	}
}
