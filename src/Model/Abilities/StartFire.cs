/*
 * Lets a solar amplifier start a fire on a tile within the source building's range that has
 * sunlight and a type that can burn. Activating schedules the ability's deselection, records the
 * use, aims the amplifier's view at the tile and starts the fire music track.
 */
using System.Collections.Generic;
using Controller;
using Data;
using Controller.Map;
using Framework;
using Model.Buildings;
using Model.Commands;
using Model.State;
using UnityEngine;
using Utils;
using View;
using View.Audio;
using View.Buildings;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;

namespace Model.Abilities
{
    public class StartFire : Ability
    {
        public StartFire(AbilityData data, ViewBuilding sourceBuilding) : base(data, sourceBuilding) { }

        protected override HashSet<GameplayTile> GetPossibleTargetTiles()
        {
            HashSet<GameplayTile> output = new HashSet<GameplayTile>();

            foreach (Vector2Int coord in (SourceBuilding.UnderlyingBuilding).coordsInRange)
            {
                GameplayTile tile = MonoSingleton<MapController>.Instance.GetGameplayTile(coord.x, coord.y);

                // Both must hold: the tile has a Sunlight resource and its type allows fire.
                if (tile.UnderlyingTile.HasResource(Resource.Sunlight) && tile.type.CanStartFire())
                {
                    output.Add(tile);
                }
            }
            
            return output;
        }

        protected override HashSet<GameplayTile> GetAffectedTargetTiles()
        {
            HashSet<GameplayTile> output = new HashSet<GameplayTile>();

            output.Add(TargetTile);

            return output;
        }

        public override void ActivateAbility()
        {
            CoroutineUtils.AfterSecondsRoutine(.01f, () => MonoSingleton<SelectionHandler>.Instance.DeselectCurrentAbility(false)); // Do this here so any other abilities wont overwrite it afterwards
            CreateLeafTornado();
            MonoSingleton<GameController>.Instance.GameState.buildingUnlocksAuxState.UseAbility(Data.abilityType);
            // GetComponent needs the source building to carry a ViewSolarAmplifier.
            SourceBuilding.GetComponent<ViewSolarAmplifier>().TargetPosition(TargetTile.GetSurfacePosition(), TargetTile);
            MonoSingleton<MusicController>.Instance.PlayFireTrack();
        }
        
        public override string GetDescription()
        {
            // Picks the name string of FirePit in the Polar region and of Fireweed otherwise. It
            // fills that into the base description, which needs a {0} placeholder.
            string regionName = MonoSingleton<StringsController>.Instance.GetStringOrDefault($"Type.{(MonoSingleton<GameController>.Instance.Region == Region.Polar ? Type.FirePit : Type.Fireweed)}.Name");
            return string.Format(base.GetDescription(), regionName);

        }
    }
}
