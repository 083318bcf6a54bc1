/*
 * ScriptableObject asset whose integer maxZoom becomes the camera controller's maxOrthoSize.
 */
using UnityEngine;

namespace RenmeVia.Profiles.QualityProfiles
{
	[CreateAssetMenu(menuName = "Example Studio/Quality/CameraMaxZoomProfile")]
	public class CameraMaxZoomProfile : ScriptableObject
	{
		public int maxZoom;
	}
}
