/*
 * Serializable, non-generic ProfileRules for QualitySettingsProfile; it adds no members.
 */
using System;
using BitCode.Profiles.Rules;
using RenmeVia.Profiles.QualityProfiles;

namespace RenmeVia.Profiles.ProfileImplementations
{
    [Serializable]
    public class QualityRules : ProfileRules<QualitySettingsProfile>
    {
    }
}
