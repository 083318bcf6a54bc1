/*
 * Whether a description condition must include something, must exclude it, or accepts either.
 */
namespace Photography.Descriptions.DescriptionConditions
{
	public enum InclusionRequirement
	{
		MustHave,
		CantHave,
		Any
	}
}
