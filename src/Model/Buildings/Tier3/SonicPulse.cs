/*
 * One-shot pulse whose rotation shrinks its radius, with an effective range of Range minus
 * rotation. GenerateDeltasForBuilding emits a same-type delta for every tile in that circle, each
 * flagged with whether animal groups are in range, and locks only the root coordinate. After the
 * command runs, the deltas go to the campaign's AnimalState and the building removes itself from
 * the map.
 */
using System.Collections.Generic;
using Controller.Map;
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.State;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier3
{
	[System.Serializable]
	public class SonicPulse : Building, IRotatable, IHasNegativeEffect
	{
		public AnimalState AnimalState
		{
			get { return MonoSingleton<Global.CampaignStateManager>.Instance.GameState.animalState; }
		}

		public int MaxRotation
		{
			// Keeps the effective range at 1 or more. For example, Range 4 allows rotations 0 to
			// 3, giving radii 4 down to 1.
			get { return Range - 1; }
		}
		
		public SonicPulse(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{ }
		
		public override bool AllowedOnTile(Tile tile)
		{
			return tile != null && !tile.type.IsBuilding();
		}
		
		public override List<Delta> GenerateDeltasForBuilding()
		{
			var deltas = new List<Delta>();
			
			CoordsToLock = new List<Vector2Int>();
			foreach (var tile in GetTilesInCircle(GetEffectiveRange()))
			{
				if (tile == null)
					continue;

				deltas.Add(new Delta(tile, tile.type, null, null, -99, null, null, true, -98, -1, -1, -1, tile.HasAnyAnimalGroupsInRange(), false));
			}

			CoordsToLock.Add(new Vector2Int(x, z));
			
			return deltas;
		}
		
		public int GetEffectiveRange()
		{
			return Range - rotation;
		}
		
		public float GetEffectiveRangeScale()
		{
			// For example, Range 4 with rotation 1 gives 3 / 4 = 0.75.
			return GetEffectiveRange() / (float) Range;
		}

		public override void RunPostCommandPlacementLogic(Command c)
		{
			AnimalState.AddSonicPulse(c.deltas);
			MapController.Instance.MapState.RemoveBuilding(this);
		}

		public void Rotate(bool backwards = false)
		{
			// Wraps in both directions. With MaxRotation 3, stepping backwards from 0 gives 3 and
			// stepping forwards from 3 gives 0.
			if (backwards)
			{
				rotation--;
				
				if (rotation < 0)
				{
					rotation = MaxRotation;
				}
			}
			else
			{
				rotation++;
				
				if (rotation > MaxRotation)
				{
					rotation = 0;
				}
			}
		}
		
		public void SetRotation(int newRotation)
		{
			rotation = Mathf.Clamp(newRotation, 0, MaxRotation);
		}

		public int GetRotation()
		{
			return rotation;
		}
	}
}
