/*
 * Serializable, non-generic Selector tying CameraRulesProfile to CameraRules and
 * CameraRulesContainer.
 */
using BitCode.Profiles;
using BitCode.Profiles.Rules;
using RenmeVia.Profiles.QualityProfiles;

namespace RenmeVia.Profiles.ProfileImplementations
{
    [System.Serializable]
    public class CameraRulesSelector : Selector<CameraRulesProfile, CameraRules, CameraRulesContainer>
    {
    }
}
