/*
 * Spreads a fluid type through a riverbed in timed groups. After an optional delay it syncs the
 * origin, then takes the groups of tileIntervals in ascending key order. In each group, a locked
 * tile that already has the target type is synced and unlocked, along with its four adjacent
 * neighbours that are not water-textured. A locked dry riverbed tile has its gameplay tile changed
 * to the target type. The wait between groups is 0.35 s for lava and 0.13 s otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using DG.Tweening;
using Framework;
using Model;
using Model.Buildings.Interfaces;
using UnityEngine;
using Utils;
using Type = Model.Type;

namespace View.Effects.TileAnims
{
	public static class TileAnimFloodFill
	{
		public static void FillOutwards(Vector2Int origin, Dictionary<int, List<Vector2Int>> tileIntervals, float delay,
			IFluidSource fluidSource, Type toChangeTo)
		{
			var transitionTime = toChangeTo == Type.Lava ? .35f : .13f;
			CoroutineUtils.StartCoroutine(WaterSpreadRoutine(origin, tileIntervals, delay, transitionTime, toChangeTo));
		}

		private static IEnumerator WaterSpreadRoutine(Vector2Int origin, Dictionary<int, List<Vector2Int>> tileIntervals,
			float delay, float transitionTime, Type toChangeTo)
		{
			if (delay > 0f)
				yield return new WaitForSeconds(delay);

			MapSyncController.Instance.ManuallySyncTile(origin, false);


			// Dictionary key order is not guaranteed, so the keys are sorted; keys {3, 1, 2} are
			// processed as 1, 2, 3.
			var keys = tileIntervals.Keys.ToList();
			keys.Sort();
			foreach (var key in keys)
			{
				foreach (var tilePos in tileIntervals[key])
				{
					// This break only leaves the current group; the outer loop still waits after
					// each remaining group.
					if (!MapController.Instance) break;

					var state = MapController.Instance.MapState.GetTile(tilePos.x, tilePos.y);
					if (MapSyncController.Instance.IsTileLocked(tilePos))
					{
						if (state.type == toChangeTo)
						{
							MapSyncController.Instance.ManuallySyncTile(tilePos, false);

							MapSyncController.Instance.UnlockTile(tilePos);
							foreach (var tileData in MapController.Instance.GetGameplayTile(tilePos.x, tilePos.y)
								.GetFourAdjNeighbourTiles())
							{
								// Water-textured neighbours are neither synced nor unlocked here.
								if (tileData.neighbour.type.IsWaterTextureType()) continue;
								
								MapSyncController.Instance.ManuallySyncTile(
									new Vector2Int(tileData.neighbour.X, tileData.neighbour.Z), false);
								MapSyncController.Instance.UnlockTile(new Vector2Int(tileData.neighbour.X, tileData.neighbour.Z));
							}
						}
						else if (state.type == Type.DryRiverbed)
						{
							// Here only the gameplay tile's type changes; no sync or unlock call
							// is made for this tile.
							MapController.Instance.GetGameplayTile(state.x, state.z).ChangeType(toChangeTo, false);
						}
					}
				}

				yield return new WaitForSeconds(transitionTime);
			}
		}

		private static int GetManhattanDist(Vector2Int a, Vector2Int b)
		{
			return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y);
		}
	}
}
