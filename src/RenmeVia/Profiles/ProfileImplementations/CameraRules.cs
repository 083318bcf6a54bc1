/*
 * Serializable, non-generic ProfileRules for CameraRulesProfile; it adds no members.
 */
using BitCode.Profiles.Rules;
using RenmeVia.Profiles.QualityProfiles;

namespace RenmeVia.Profiles.ProfileImplementations
{
    [System.Serializable]
    public class CameraRules : ProfileRules<CameraRulesProfile>
    {
    }
}
