using System;

namespace Photography.Descriptions.DescriptionConditions
{
	/// <summary>
	/// The tile type that covers most of the photo.
	/// </summary>
	[Serializable]
	public class MapTileConstraint : ConditionConstraint
	{
		public Model.Type TileType;

		protected override bool IsShown(CapturedImageData imageData)
		{
			var tile = imageData.PrimaryMajorityGameplayTile;
			return tile != null && tile.type == TileType;
		}
	}
}
