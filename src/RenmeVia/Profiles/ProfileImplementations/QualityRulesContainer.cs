/*
 * Serializable, non-generic ProfileRulesContainer pairing QualitySettingsProfile with
 * QualityRules; it adds no members.
 */
using System;
using BitCode.Profiles.Rules;
using RenmeVia.Profiles.QualityProfiles;
using UnityEngine;

namespace RenmeVia.Profiles.ProfileImplementations
{
    [Serializable]
    public class QualityRulesContainer : ProfileRulesContainer<QualitySettingsProfile, QualityRules>
    {
    }
}
