/*
 * Grows vegetation when it appears. In Start, each step's transform shrinks to 0.001 and tweens,
 * after its own delay, to a random scale between its minimum and maximum. PlayWhenComplete counts
 * finished steps. When the count reaches the number of steps and a reward is enabled for a set
 * tile, it executes a command adding 1 currency for that tile. It then sends a resource visual
 * from 3 units above the tile back to the currency point.
 */
using System;
using Config;
using Controller;
using Controller.Map;
using DG.Tweening;
using Framework;
using Model;
using Model.Commands;
using UnityEngine;
using Utils;
using View.Buildings;
using View.Handlers;
using View.Tiles.Gameplay;
using Random = UnityEngine.Random;

namespace View.Effects
{
	public class VegetationGrowAnim : MonoBehaviour
	{
		[Serializable]
		class VegetationStep
		{
			public Transform toScale;
			public float delay;
			public float minEndingScale = 1f;
			public float maxEndingScale = 1f;
			public float duration = 1f;
			public Ease ease = Ease.InOutSine;
		}

		[SerializeField] VegetationStep[] vegetationSteps;

		[HideInInspector] public bool giveResourcesWhenComplete;
		[HideInInspector] public Vector2Int coords;
		[HideInInspector] public ViewBuilding building;

		private int _completeCount;

		private void Start()
		{
			_completeCount = 0;
			foreach (var veg in vegetationSteps)
			{
				veg.toScale.SetScale(.001f);
				// With the defaults of 1 for both minimum and maximum, the final scale is exactly
				// 1.
				veg.toScale.DOScale(Vector3.one * Random.Range(veg.minEndingScale, veg.maxEndingScale), veg.duration)
					.SetDelay(veg.delay).SetEase(veg.ease);
			}
		}

		private void PlayWhenComplete()
		{
			_completeCount++;
			// The equality check makes the reward happen only on the call that reaches the step
			// count. With no steps, the count starts at 1 and never matches.
			if (_completeCount == vegetationSteps.Length) 
			{
				if (giveResourcesWhenComplete)
				{
					// A default value of (0,0) is treated as unset, so a tile at (0,0) gives no
					// reward.
					if (coords != default)
					{
						var toChange = MapController.Instance.MapState.GetTile(coords.x, coords.y);
						
						var delta = new Delta(toChange, toChange.type, null, null, -99);
						var command = new Command(new System.Collections.Generic.List<Delta> {delta}) {currencyDelta = 1};
						GameController.Instance.ExecuteCommand(command);

						ResourceTornadoHandler.Instance.SendResourceBackToCurrencyPoint(coords.ToVector3XZ(),
							coords.ToVector3XZ().PlusY(3f));
					}
				}
			}
		}
	}
}
