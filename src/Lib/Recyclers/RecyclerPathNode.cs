/*
 * Wraps a gameplay tile as an A* path node. A tile is walkable only when it is river or one of the
 * five building types listed, and the context argument is ignored.
 */
using Model;
using Utils.AStar;
using View.Tiles.Gameplay;

namespace Lib.Recyclers
{
	public class RecyclerPathNode : IPathNode<object>
	{
		public GameplayTile tile;

		public RecyclerPathNode(GameplayTile tile) { this.tile = tile; }

		public bool IsWalkable(object inContext)
		{
			return tile.type switch {
				Type.River => true,
				Type.WaterPump => true,
				Type.LoadingPort => true,
				Type.PoundLock => true,
				Type.WaterRecyclerStation => true,
				Type.WildlifeBridge => true,
				_ => false
			};
		}
	}
}
