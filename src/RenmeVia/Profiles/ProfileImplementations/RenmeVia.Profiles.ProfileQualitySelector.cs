/*
 * Closes the generic profile types over concrete quality profiles, so each pairing is a named,
 * non-generic class. Each rules class closes ProfileRules over one profile asset type, each
 * container is typed on that profile and its rules class, and each selector on all three. The
 * classes add no members. [System.Serializable] lets Unity store them in serialized fields, and
 * the DataProfileSelector components name them as type arguments.
 */
using BitCode.Profiles;
using BitCode.Profiles.Rules;
using RenmeVia.Profiles.ProfileImplementations;
using RenmeVia.Profiles.QualityProfiles;
using UnityEngine;
using UnityEngine.Rendering;

namespace RenmeVia.Profiles.ProfileImplementations
{
	[System.Serializable]
	public class AtlasProfileRules : ProfileRules<AtlasQualityProfile>
	{
		
	}
	
	[System.Serializable]
	public class AtlasProfileRulesContainer : ProfileRulesContainer<AtlasQualityProfile, AtlasProfileRules>
	{
		
	}
	
	[System.Serializable]
	public class AtlasQualitySelector : Selector<AtlasQualityProfile, AtlasProfileRules, AtlasProfileRulesContainer>
	{
		
	}
	
	[System.Serializable]
	public class GrassQualityProfileRules : ProfileRules<GrassQualityProfile>
	{
		
	}
	
	[System.Serializable]
	public class GrassQualityProfileRulesContainer : ProfileRulesContainer<GrassQualityProfile, GrassQualityProfileRules>
	{
		
	}
	
	[System.Serializable]
	public class GrassQualitySelector : Selector<GrassQualityProfile, GrassQualityProfileRules, GrassQualityProfileRulesContainer>
	{
		
	}
	
	[System.Serializable]
	public class PostProcessingRules : ProfileRules<PostProcessingQualityProfile>
	{
		
	}
}
