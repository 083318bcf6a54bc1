/*
 * Gathers the kinds of the photo's herds into a set and passes it, with AnimalHerdType, to the
 * base class's ContainsAll or ContainsNone. A null herd list gives an empty set, and several herds
 * of one kind count only once.
 */
using System;
using System.Collections.Generic;
using Model;

namespace Photography.Descriptions.DescriptionConditions
{
	/// <summary>
	/// Animal herds in the photo: MustHave wants every listed kind, CantHave none of them.
	/// </summary>
	[Serializable]
	public class AnimalHerdConstraint : ConditionConstraint
	{
		public List<AnimalType> AnimalHerdType = new List<AnimalType>();

		protected override bool IsShown(CapturedImageData imageData)
		{
			return ContainsAll(HerdTypes(imageData), AnimalHerdType);
		}

		protected override bool IsAbsent(CapturedImageData imageData)
		{
			return ContainsNone(HerdTypes(imageData), AnimalHerdType);
		}

		private static HashSet<AnimalType> HerdTypes(CapturedImageData imageData)
		{
			var types = new HashSet<AnimalType>();
			if (imageData.Herds != null)
			{
				foreach (var herd in imageData.Herds)
				{
					types.Add(herd.AnimalTypeType);
				}
			}

			return types;
		}
	}
}
