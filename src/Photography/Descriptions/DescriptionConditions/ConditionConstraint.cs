using System;
using System.Collections.Generic;

namespace Photography.Descriptions.DescriptionConditions
{
	/// <summary>
	/// One thing a description asks of a photo. A constraint that is not included always holds;
	/// otherwise Requirement says whether the photo must show it, must not show it, or either.
	/// </summary>
	[Serializable]
	public abstract class ConditionConstraint
	{
		public bool IncludeConstraint;
		public InclusionRequirement Requirement = InclusionRequirement.MustHave;

		public bool IsMet(CapturedImageData imageData)
		{
			if (!IncludeConstraint || Requirement == InclusionRequirement.Any)
			{
				return true;
			}

			return Requirement == InclusionRequirement.MustHave ? IsShown(imageData) : IsAbsent(imageData);
		}

		/// <summary>
		/// Whether the photo shows what this constraint names.
		/// </summary>
		protected abstract bool IsShown(CapturedImageData imageData);

		/// <summary>
		/// Whether the photo shows none of it; for a single value the opposite of IsShown.
		/// </summary>
		protected virtual bool IsAbsent(CapturedImageData imageData)
		{
			return !IsShown(imageData);
		}

		/// <summary>
		/// Every wanted value is among the found ones. An empty list asks for nothing.
		/// </summary>
		protected static bool ContainsAll<T>(ICollection<T> found, List<T> wanted)
		{
			if (wanted == null)
			{
				return true;
			}

			foreach (var value in wanted)
			{
				if (found == null || !found.Contains(value))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// None of the listed values is among the found ones.
		/// </summary>
		protected static bool ContainsNone<T>(ICollection<T> found, List<T> listed)
		{
			if (listed == null || found == null)
			{
				return true;
			}

			foreach (var value in listed)
			{
				if (found.Contains(value))
				{
					return false;
				}
			}

			return true;
		}
	}
}
