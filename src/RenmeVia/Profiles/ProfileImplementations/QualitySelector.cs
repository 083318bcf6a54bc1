/*
 * Serializable, non-generic Selector tying QualitySettingsProfile to QualityRules and
 * QualityRulesContainer.
 */
using BitCode.Profiles;
using BitCode.Profiles.Rules;
using RenmeVia.Profiles.QualityProfiles;

namespace RenmeVia.Profiles.ProfileImplementations
{
    [System.Serializable]
    public class QualitySelector : Selector<QualitySettingsProfile, QualityRules, QualityRulesContainer>
    {
    }
}
