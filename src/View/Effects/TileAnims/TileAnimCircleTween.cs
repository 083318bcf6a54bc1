/*
 * Reveals locked map tiles in rings around an origin, spreading outward or closing inward. On each
 * ring step, affected tiles that MapSyncController reports as locked are synced. Those whose sync
 * returns true bounce, and every synced tile is passed to the optional callback. Both entry points
 * take the radius from the farthest affected position when maxSize is 0. They then run a coroutine
 * that waits for delay and takes one ring step per ringWaitTime. Bounces are DOTween sequences
 * tracked per tile in a static dictionary, so a new bounce on a tile stops the one already
 * running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using DG.Tweening;
using Framework;
using Model;
using UnityEngine;
using View.Tiles;
using View.Tiles.Gameplay;
using Utils;

namespace View.Effects.TileAnims
{
	public static class TileAnimCircleTween
	{
		private static Dictionary<GameplayTile, Sequence> _sequences = new Dictionary<GameplayTile, Sequence>();

		public static void CreateTileWaveOutwards(Vector2Int origin, HashSet<Vector2Int> affectedPositions,
			float delay = 1f, int maxSize = 0, Action<GameplayTile> tileChangedCallback = null, bool bounceTile = true, float ringWaitTime = .15f)
		{
			// A maxSize of 0 means "compute it". For example, origin (0,0) with farthest position
			// (3,4) gives distance 5, so maxSize is 5 and the coroutine receives 6.
			if (maxSize == 0)
			{
				maxSize = 0;
				foreach (var pos in affectedPositions)
				{
					var dist = Mathf.RoundToInt(Vector2.Distance(origin, pos));
					if (dist > maxSize)
					{
						maxSize = dist;
					}
				}
			}

			CoroutineUtils.StartCoroutine(WaveCoroutine(origin, maxSize + 1, affectedPositions, delay, tileChangedCallback, bounceTile, ringWaitTime));
		}

		public static void CreateTileWaveInwards(Vector2Int origin, HashSet<Vector2Int> affectedPositions,
			float delay = 1f, int maxSize = 0, Action<GameplayTile> tileChangedCallback = null, bool bounceTile = true, float ringWaitTime = .15f)
		{
			if (maxSize == 0)
			{
				maxSize = 0;
				foreach (var pos in affectedPositions)
				{
					var dist = Mathf.RoundToInt(Vector2.Distance(origin, pos));
					if (dist > maxSize)
					{
						maxSize = dist;
					}
				}
			}

			CoroutineUtils.StartCoroutine(ReverseWaveCoroutine(origin, maxSize + 1, affectedPositions, delay, tileChangedCallback, bounceTile, ringWaitTime));
		}

		public static void BounceTile(GameplayTile t)
		{
			BounceGameplayTile(t);
		}

		private static IEnumerator WaveCoroutine(Vector2Int origin, int maxSize, HashSet<Vector2Int> affectedPositions,
			float delay = 1f, Action<GameplayTile> tileChangedCallback = null, bool bounceTile = true, float ringWaitTime = .15f)
		{
			yield return new WaitForSeconds(delay);

			int radius = 1;
			while (radius <= maxSize)
			{
				// The circle is filled, so inner positions are visited again on every pass. They
				// are acted on only while IsTileLocked still reports them locked.
				var circle = CartesianUtils.GetFilledCircle(radius, origin);
				foreach (var pos in circle)
				{
					// Without a MapSyncController nothing is synced, but the coroutine still waits
					// out every ring.
					if (MapSyncController.Instance && 
					    MapSyncController.Instance.IsTileLocked(pos) &&
					    affectedPositions.Contains(pos))
					{
						GameplayTile gT = MapController.Instance.GetGameplayTile(pos.x, pos.y);
						
						var transitioned = MapSyncController.Instance.ManuallySyncTile(pos, false);
						// A bounce needs the sync to report a transition, but the callback fires
						// for every synced tile either way.
						if (bounceTile && transitioned)
						{
							BounceGameplayTile(gT);
						}

						tileChangedCallback?.Invoke(gT);
					}
				}

				radius++;
				yield return new WaitForSeconds(ringWaitTime);
			}
		}

		private static IEnumerator ReverseWaveCoroutine(Vector2Int origin, int maxSize,
			HashSet<Vector2Int> affectedPositions,
			float delay = 1f, Action<GameplayTile> tileChangedCallback = null, bool bounceTile = true, float ringWaitTime = .15f)
		{
			yield return new WaitForSeconds(delay);

			// Works from the outside in: each pass syncs the affected tiles that lie outside the
			// current radius, and a last pass at zero syncs the rest, including the origin.
			int radius = maxSize;
			while (radius >= 0)
			{
				foreach (var pos in affectedPositions)
				{
					if ((radius == 0 || !CartesianUtils.IsPointInsideCircle(origin, pos, radius)) && 
					    MapSyncController.Instance && 
					    MapSyncController.Instance.IsTileLocked(pos) &&
					    affectedPositions.Contains(pos))
					{
						GameplayTile gT = MapController.Instance.GetGameplayTile(pos.x, pos.y);

						var transitioned = MapSyncController.Instance.ManuallySyncTile(pos, false);
						if (bounceTile && transitioned)
						{
							BounceGameplayTile(gT);
						}

						tileChangedCallback?.Invoke(gT);
					}
				}

				radius--;
				yield return new WaitForSeconds(ringWaitTime);
			}
		}

		private static void BounceGameplayTile(GameplayTile gT)
		{
			// Killing the old sequence fires its OnKill, and OnAnimComplete removes the entry, so
			// the Add below does not hit a duplicate key.
			if (_sequences.ContainsKey(gT))
			{
				_sequences[gT].Kill();
			}

			// Building tiles never bounce; any bounce already running on them has been stopped
			// above.
			if (gT.type.IsBuilding())
			{
				return;
			}

			gT.CellVisuals.ShowUndergroundStrata();
			var seq = DOTween.Sequence();
			// The tile rises 0.35 units in 0.4 s and returns in 0.4 s, showing the underground
			// strata for the full 0.8 s.
			seq.Append(gT.CellVisuals.BounceTile.transform.DOLocalMoveY(.35f, .4f).SetEase(Ease.InOutSine));
			seq.Append(gT.CellVisuals.BounceTile.transform.DOLocalMoveY(.0f, .4f).SetEase(Ease.InOutSine));
			// Both completion and kill route here. The ContainsKey check in OnAnimComplete lets it
			// run more than once without error.
			seq.OnComplete(() => OnAnimComplete(gT));
			seq.OnKill(() => OnAnimComplete(gT));
			_sequences.Add(gT, seq);
			seq.Play();
		}

		private static void OnAnimComplete(GameplayTile tile)
		{
			tile.CellVisuals.HideUndergroundStrata();
			if (_sequences.ContainsKey(tile))
				_sequences.Remove(tile);
		}
	}
}
