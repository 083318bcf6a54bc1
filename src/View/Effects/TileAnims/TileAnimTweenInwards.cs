/*
 * Reveals locked tiles in a wave that closes in on a centre point. Hollow rings run from maxSize+1
 * down to 1, 0.15 s apart. On each ring, locked affected tiles are synced, and those whose sync
 * returns true bounce through TileAnimCircleTween. A final sweep syncs any affected tile still
 * locked after the rings.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using DG.Tweening;
using Framework;
using Model;
using UnityEngine;
using Utils;
using View.Tiles;
using View.Tiles.Gameplay;

namespace View.Effects.TileAnims
{
	public static class TileAnimTweenInwards
	{
		public static void CreateTileWaveInwards(Vector2Int center, HashSet<Vector2Int> affectedPositions,
			float delay = 1f,
			int maxSize = 0)
		{
			// When maxSize is 0, it becomes the rounded distance to the farthest affected
			// position.
			if (maxSize == 0)
			{
				maxSize = 0;
				foreach (var pos in affectedPositions)
				{
					var dist = Mathf.RoundToInt(Vector2.Distance(center, pos));
					if (dist > maxSize)
					{
						maxSize = dist;
					}
				}
			}

			CoroutineUtils.StartCoroutine(WaveCoroutine(center, maxSize + 1, affectedPositions, delay));
		}

		private static IEnumerator WaveCoroutine(Vector2Int center, int maxSize,
			HashSet<Vector2Int> affectedPositions,
			float delay = 1f)
		{
			yield return new WaitForSeconds(delay);

			int radius = maxSize;
			while (radius >= 1)
			{
				var ring = CartesianUtils.GetEmptyCircle(radius, center);

				var manuallySynced = new List<Vector2Int>();
				foreach (var pos in ring)
				{
					// Unlike TileAnimCircleTween, this relies on MapSyncController.Instance being
					// present.
					if (MapSyncController.Instance.IsTileLocked(pos) &&
					    affectedPositions.Contains(pos))
						if (MapSyncController.Instance.ManuallySyncTile(pos, false))
						{
							manuallySynced.Add(pos);
							TileAnimCircleTween.BounceTile(
								MapController.Instance.GetGameplayTile(pos.x, pos.y));
						}
				}

				radius--;
				yield return new WaitForSeconds(.15f);
			}

			// Covers the centre, which no ring reaches because the loop stops at radius 1, and any
			// affected position no ring visited.
			foreach (var pos in affectedPositions)
			{
				if (MapSyncController.Instance.IsTileLocked(pos))
				if(MapSyncController.Instance.ManuallySyncTile(pos, false))
				{
					TileAnimCircleTween.BounceTile(
						MapController.Instance.GetGameplayTile(pos.x, pos.y));
				}
			}
		}
	}
}
