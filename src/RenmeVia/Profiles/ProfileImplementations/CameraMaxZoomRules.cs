/*
 * Serializable, non-generic ProfileRules for CameraMaxZoomProfile; it adds no members.
 */
using BitCode.Profiles.Rules;
using RenmeVia.Profiles.QualityProfiles;

namespace RenmeVia.Profiles.ProfileImplementations
{
    [System.Serializable]
    public class CameraMaxZoomRules : ProfileRules<CameraMaxZoomProfile>
    {
    }
}
