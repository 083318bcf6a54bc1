/*
 * Places a research center on buildable land that changes no terrain beyond its own footprint.
 * After the base placement logic has run, it tells the GameController that a research centre has
 * been placed.
 */
using System.Collections.Generic;
using Controller;
using Data;
using Model.Commands;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class ResearchCenter : Building
	{
		public ResearchCenter(int x, int z, BuildingData buildingData) : base(x, z, buildingData) { }

		public override bool AllowedOnTile(Tile tile)
		{
			return tile != null && tile.type.IsBuildableLand();
		}

		public override List<Delta> GenerateDeltasForBuilding()
		{
			List<Delta> deltas = new List<Delta>();
			deltas.AddRange(ChangeToBuildingType());

			return deltas;
		}

		public override void RunPostCommandPlacementLogic(Commands.Command c)
		{
			base.RunPostCommandPlacementLogic(c);
			// The notification comes after the base logic, so the placement has already been
			// handled when the controller is told.
			MonoSingleton<GameController>.Instance.ResearchCentrePlaced();
		}
	}
}
