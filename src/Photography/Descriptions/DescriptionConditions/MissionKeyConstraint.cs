using System;
using Model;

namespace Photography.Descriptions.DescriptionConditions
{
	/// <summary>
	/// The photo was taken on the given mission.
	/// </summary>
	[Serializable]
	public class MissionKeyConstraint : ConditionConstraint
	{
		public Mission MissionKey;

		protected override bool IsShown(CapturedImageData imageData)
		{
			return imageData.MissionKey == MissionKey;
		}
	}
}
