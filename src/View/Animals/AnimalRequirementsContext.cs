/*
 * Bundles what a requirement evaluates: the animal type and its config, the selected tile and the
 * tiles in the surrounding area.
 */
using System.Collections.Generic;
using Data;
using Model;
using View.Tiles.Gameplay;

namespace View.Animals
{
    public class AnimalRequirementsContext
    {
        public AnimalType AnimalType;
        public GameplayTile selectedTile;
        public List<GameplayTile> tilesInArea;
        public AnimalConfig config;

        /// <summary>
        /// Stores the given references as they are, so the tile list is shared with the caller, not
        /// copied. selectedTile may be null, which several requirements grade as Wrong.
        /// </summary>
        public AnimalRequirementsContext(AnimalType animalType, GameplayTile selectedTile, List<GameplayTile> tilesInArea, AnimalConfig config)
        {
            AnimalType = animalType;
            this.selectedTile = selectedTile;
            this.tilesInArea = tilesInArea;
            this.config = config;
        }
    }
}
