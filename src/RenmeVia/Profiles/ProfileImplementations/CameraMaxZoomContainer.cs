/*
 * Serializable, non-generic ProfileRulesContainer pairing CameraMaxZoomProfile with
 * CameraMaxZoomRules; it adds no members.
 */
using BitCode.Profiles.Rules;
using RenmeVia.Profiles.QualityProfiles;

namespace RenmeVia.Profiles.ProfileImplementations
{
    [System.Serializable]
    public class CameraMaxZoomContainer : ProfileRulesContainer<CameraMaxZoomProfile, CameraMaxZoomRules>
    {
    }
}
