/*
 * Serializable, non-generic ProfileRulesContainer pairing CameraRulesProfile with CameraRules; it
 * adds no members.
 */
using BitCode.Profiles.Rules;
using RenmeVia.Profiles.QualityProfiles;

namespace RenmeVia.Profiles.ProfileImplementations
{
    [System.Serializable]
    public class CameraRulesContainer : ProfileRulesContainer<CameraRulesProfile, CameraRules>
    {
    }
}
