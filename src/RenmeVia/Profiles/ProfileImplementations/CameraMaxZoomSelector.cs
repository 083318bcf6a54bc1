/*
 * Serializable, non-generic Selector tying CameraMaxZoomProfile to its rules type
 * CameraMaxZoomRules and its container CameraMaxZoomContainer.
 */
using BitCode.Profiles;
using BitCode.Profiles.Rules;
using RenmeVia.Profiles.QualityProfiles;

namespace RenmeVia.Profiles.ProfileImplementations
{
    [System.Serializable]
    public class CameraMaxZoomSelector : Selector<CameraMaxZoomProfile, CameraMaxZoomRules, CameraMaxZoomContainer>
    {
    }
}
