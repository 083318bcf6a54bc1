/*
 * A lattice corner whose identity is its position. Equality and hashing use only the Vector3, so
 * two verts at the same point collide as dictionary keys whatever their links. It records
 * neighbouring verts and surrounding cells by offset and can reindex those cells as 0 to 3.
 */
using System;
using System.Collections.Generic;
using View.Tiles.Gameplay;
using UnityEngine;


namespace View.Tiles.New.Landscape
{
	public class Vert
	{
		public readonly Dictionary<Vector2Int, Vert> connectedVerts;
		public readonly Dictionary<Vector2Int, Cell> surroundingCells;
		public Vector3 position;

		[NonSerialized]
		public readonly LandscapeTile LandscapeTile;

		Dictionary<int, Cell> _surroundingCellsWith1DIndexCached;

		public Vert(Vector3 position, LandscapeTile landscapeTile)
		{
			this.position = position;
			LandscapeTile = landscapeTile;
			connectedVerts = new Dictionary<Vector2Int, Vert>();
			surroundingCells = new Dictionary<Vector2Int, Cell>();
		}

		public Vector2Int GetIntCoords()
		{
			return new Vector2Int(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.z));
		}

		/// <summary>
		/// Built on the first call and cached, so cells added to surroundingCells afterwards are
		/// not reflected. Offsets map (-1,-1) to 0, (0,-1) to 1, (-1,0) to 2 and (0,0) to 3; a
		/// missing offset leaves its index absent.
		/// </summary>
		public Dictionary<int, Cell> SurroundingCellsWith1DIndex()
		{
			if (_surroundingCellsWith1DIndexCached != null)
				return _surroundingCellsWith1DIndexCached;

			_surroundingCellsWith1DIndexCached = new Dictionary<int, Cell>();

			Vector2Int key = new Vector2Int(0, 0);
			if (surroundingCells.ContainsKey(key))
				_surroundingCellsWith1DIndexCached[3] = surroundingCells[key];

			key = new Vector2Int(-1, -1);
			if (surroundingCells.ContainsKey(key))
				_surroundingCellsWith1DIndexCached[0] = surroundingCells[key];

			key = new Vector2Int(0, -1);
			if (surroundingCells.ContainsKey(key))
				_surroundingCellsWith1DIndexCached[1] = surroundingCells[key];

			key = new Vector2Int(-1, 0);
			if (surroundingCells.ContainsKey(key))
				_surroundingCellsWith1DIndexCached[2] = surroundingCells[key];

			return _surroundingCellsWith1DIndexCached;
		}

		protected bool Equals(Vert other)
		{
			// Uses exact Vector3 equality, so positions must match precisely.
			return position.Equals(other.position);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((Vert)obj);
		}

		public override int GetHashCode()
		{
			// Matches Equals by hashing position. Because position is a public field, changing it
			// while the vert is a key in a hash-based collection would make lookups miss.
			return position.GetHashCode();
		}
	}
}
