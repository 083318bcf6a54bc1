/*
 * Serializable, non-generic Selector tying PostProcessingQualityProfile to PostProcessingRules and
 * PostProcessingProfileRulesContainer.
 */
using System;
using UnityEngine;

namespace RenmeVia.Profiles.ProfileImplementations
{
    [Serializable]
    public class PostProcessingQualitySelector : BitCode.Profiles.Selector<RenmeVia.Profiles.QualityProfiles.PostProcessingQualityProfile, PostProcessingRules, PostProcessingProfileRulesContainer>
    {
    }
}
