/*
 * A grid cell keyed by rounded world X and Z that links its corner verts and its neighbouring
 * cells. It reads its model tile from the map controller's state on every access instead of
 * storing it.
 */
using System;
using System.Collections.Generic;
using Controller.Map;
using Framework;
using Model;
using UnityEngine;
using View.Tiles.New.Landscape;
using Utils;

namespace View.Tiles.Gameplay
{
	public class Cell
	{
		public Dictionary<Vector2Int, Vert> cornerVerts;
		public Dictionary<Vector2Int, Cell> neighbouringCells;

		public Vector2Int position;
		public Tile Tile => MonoSingleton<MapController>.Instance.MapState.GetTile(position.x, position.y);

		[NonSerialized] public GameplayTile GameplayTile;
		public int X => position.x;
		public int Z => position.y;

		public Cell(Vector3 position, GameplayTile gameplayTile)
		{
			// Rounds world X and Z to the nearest integer, so (3.6, 0, -1.2) becomes (4, -1).
			this.position = new Vector2Int(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.z));

			GameplayTile = gameplayTile;
			cornerVerts = new Dictionary<Vector2Int, Vert>();
			neighbouringCells = new Dictionary<Vector2Int, Cell>();
		}
	}
}
