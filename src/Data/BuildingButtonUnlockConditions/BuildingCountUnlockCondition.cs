/*
 * Unlock condition met by having a number of buildings of the configured type on the map. The
 * parameterless overload counts Building objects in the live map state. The GameState overload
 * counts tiles of the type and divides by the footprint area to get a building count. When the
 * type cannot appear on its own and the mission lacks that building, both overloads report the
 * condition as complete and log an error once.
 */
using System;
using System.Linq;
using Global;
using Model;
using Model.Buildings;
using UnityEngine;
using Utils;

namespace Data.BuildingButtonUnlockConditions
{
	[Serializable]
	public class BuildingCountUnlockCondition : BuildingButtonUnlockCondition
	{
		[SerializeField]
		public int countRequired;

		/// <summary>
		/// Set after the first missing-building error so the log is written once per instance; both
		/// GetProgress overloads share it.
		/// </summary>
		private bool _missingError;

		private int BuildingCount => MonoSingleton<Controller.Map.MapController>.Instance.MapState.Buildings.Count((Building building) => building.Type == type);

		public override float GetProgress()
		{
			if (!type.CanAppearWithoutPlayerBuildingDirectly() && !MonoSingleton<CampaignStateManager>.Instance.GameState.MissionData.HasBuilding(type))
			{
				if (!_missingError)
				{
					_missingError = true;
					Debug.LogError($"MissionData is missing {type}, so ignoring building unlock condition");
				}
				return 1f;
			}
			return (float)BuildingCount / (float)countRequired;
		}

		public override float GetProgress(Model.State.GameState gameState)
		{
			if (!type.CanAppearWithoutPlayerBuildingDirectly() && !gameState.MissionData.HasBuilding(type))
			{
				if (!_missingError)
				{
					_missingError = true;
					Debug.LogError($"MissionData is missing {type}, so ignoring building unlock condition");
				}
				return 1f;
			}
			// A building is created here only to read the type's footprint. The tile division is
			// integer, so with a 2x2 footprint 13 tiles give 13 / 4 = 3 buildings before dividing
			// by countRequired.
			Building building = BuildingFactory.CreateBuilding(type);
			int tilesPerBuilding = building.Footprint.x * building.Footprint.y;
			return (float)(gameState.mapState.CountOfType(type) / tilesPerBuilding) / (float)countRequired;
		}

		public override string GetUnlockHoverText()
		{
			// The satellite text is a fixed string with no count or name arguments.
			if (type == Model.Type.FallenSatellite)
			{
				return MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault("Ui.UnlockCondition.BuildingCountUnlockConditionSatellite");
			}
			string stringKey = base.GetUnlockHoverText();
			string stringOrDefault = MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault(stringKey);
			int progressRemaining = GetProgressRemaining();
			string arg = "<color=green>" + progressRemaining + "</color>";
			// The singular name key is used only when exactly one remains; zero and larger counts
			// use the plural.
			string arg2 = ((progressRemaining == 1) ? ".Name" : ".NamePlural");
			if (type == Model.Type.SkyscraperShell)
			{
				return string.Format(MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault("Ui.UnlockCondition.BuildingCountUnlockConditionSkyscraper"), arg, MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault("Building." + type.ToString() + arg2));
			}
			return string.Format(stringOrDefault, arg, MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault("Building." + type.ToString() + arg2));
		}

		public override int GetProgressRemaining()
		{
			return Mathf.Max(0, countRequired - BuildingCount);
		}

		public override int GetProgressRequired()
		{
			return countRequired;
		}
	}
}
