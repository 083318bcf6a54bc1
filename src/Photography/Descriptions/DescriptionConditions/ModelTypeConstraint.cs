using System;
using System.Collections.Generic;

namespace Photography.Descriptions.DescriptionConditions
{
	/// <summary>
	/// Buildings in the photo: MustHave wants every listed type, CantHave none of them.
	/// </summary>
	[Serializable]
	public class ModelTypeConstraint : ConditionConstraint
	{
		public List<Model.Type> ModelType = new List<Model.Type>();

		protected override bool IsShown(CapturedImageData imageData)
		{
			return ContainsAll(imageData.Buildings, ModelType);
		}

		protected override bool IsAbsent(CapturedImageData imageData)
		{
			return ContainsNone(imageData.Buildings, ModelType);
		}
	}
}
