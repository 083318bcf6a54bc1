/*
 * Serializable, non-generic ProfileRulesContainer pairing PostProcessingQualityProfile with
 * PostProcessingRules; it adds no members.
 */
using System;
using UnityEngine;

namespace RenmeVia.Profiles.ProfileImplementations
{
    [Serializable]
    public class PostProcessingProfileRulesContainer : BitCode.Profiles.Rules.ProfileRulesContainer<RenmeVia.Profiles.QualityProfiles.PostProcessingQualityProfile, PostProcessingRules>
    {

    }
}
