/*
 * Relocates a selected animal group to a new tile. SelectedGroup is set from outside, and until it
 * is there are no targets. Targets are map tiles that suit the group's territory rules. Activation
 * pays the cost, records the use, despawns the group's individuals and relocates the group. Select
 * and Deselect toggle the animal controller's moving flag, and each target update draws an arc
 * from the territory centre.
 */
using System.Collections.Generic;
using System.Linq;
using Controller;
using Data;
using Controller.Map;
using Framework;
using Model.Buildings;
using Model.Buildings.Interfaces;
using Model.Commands;
using UnityEngine;
using Utils;
using View;
using View.Buildings;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Gameplay;

namespace Model.Abilities
{
    public class MoveAnimalGroup : Ability
    {
        /// <summary>
        /// Set from outside; while null, no tile is a target and Deselect skips deselecting a
        /// group.
        /// </summary>
        public ViewAnimalGroup SelectedGroup;
        
        public MoveAnimalGroup(AbilityData data, ViewBuilding sourceBuilding) : base(data, sourceBuilding) { }
        
        
        protected override HashSet<GameplayTile> GetPossibleTargetTiles()
        {
            HashSet<GameplayTile> output = new HashSet<GameplayTile>();

            if (!SelectedGroup)
            {
                return output;
            }
            
            foreach (GameplayTile tile in MonoSingleton<MapController>.Instance.GetAllGameplayTiles())
            {
                Tile underlyingTile = tile.UnderlyingTile;
                // A tile qualifies only if all of these hold: the territory can expand through its
                // type, its height lies within the expand bounds inclusive, no group of the same
                // type is in range, it is not unsafe for animals, and it is not sonic pulsed.
                if (SelectedGroup.AnimalGroup.Data.territory.IsExpandThrough(tile.type) && tile.height >= SelectedGroup.AnimalGroup.Data.territory.ExpandHeightBottom
                    && tile.height <= SelectedGroup.AnimalGroup.Data.territory.ExpandHeightTop
                    && !underlyingTile.HasAnimalGroupsOfTypeInRange(SelectedGroup.AnimalGroup.type)
                    && !tile.IsUnsafeForAnimals
                    && !MonoSingleton<AnimalController>.Instance.AnimalState.IsTileSonicPulsed(underlyingTile))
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
            MonoSingleton<GameController>.Instance.ExecuteCommand(GetCostCommand());
            MonoSingleton<GameController>.Instance.GameState.buildingUnlocksAuxState.UseAbility(Data.abilityType);

            // HomePoint's y is used as the z coordinate for the tile lookup. The resource effect
            // runs from that tile to the target before the group is despawned and moved.
            Vector2 position = SelectedGroup.HomePoint;
            GameplayTile centreTile = MonoSingleton<MapController>.Instance.GetGameplayTile(position.x, position.y);
            MonoSingleton<ResourceTornadoHandler>.Instance.SendResourcesFromAtoB(centreTile.GetSurfacePosition(), TargetTile.GetSurfacePosition());
            SelectedGroup.DespawnIndividuals();
            SelectedGroup.AnimalGroup.Relocate(TargetTile.UnderlyingTile);
            SelectedGroup.Deselect();
        }

        public override void Select()
        {
            base.Select();
            MonoSingleton<AnimalController>.Instance.AnimalMovingSelected = true;
        }

        public override void Deselect()
        {
            base.Deselect();
            MonoSingleton<AnimalController>.Instance.AnimalMovingSelected = false;
            if (SelectedGroup)
            {
                SelectedGroup.Deselect();
            }
            // Clears the arc drawn by UpdateTargetTile.
            MonoSingleton<PreviewHandler>.Instance.ClearParabolicLines();
        }

        public override void UpdateTargetTile(GameplayTile target)
        {
            base.UpdateTargetTile(target);
            
            if (SelectedGroup)
            {
                // Old lines are cleared first so only one arc shows. Its colour follows
                // IsCurrentTargetValid for the new target: green if valid, red if not.
                MonoSingleton<PreviewHandler>.Instance.ClearParabolicLines();
                MonoSingleton<PreviewHandler>.Instance.DrawParabolicLine(SelectedGroup.AnimalGroup.TerritoryCenter.ToVector3XZ(), target.GetSurfacePosition(), 
                                                                         IsCurrentTargetValid() ? Color.green : Color.red);
            }
        }

        public override string GetDescription()
        {
            return ""; // Overriding to be nothing from the default, may be changed in future to show details relevant to the group
        }
    }
}
