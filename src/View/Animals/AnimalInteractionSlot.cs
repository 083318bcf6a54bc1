/*
 * Marks a spot where one animal can carry out an interaction, tagged by an InteractionSlotTag. On
 * Awake the slot finds the gameplay tile under it and registers with the slot handler singleton
 * when both exist. OnDestroy unregisters under the same checks. OccupySlot and FreeSlot track the
 * one animal using the slot. OccupySlot fades the animal out when the tile holds a transparent
 * skyscraper, and FreeSlot fades it back whenever it has an AnimalTransparency.
 */
using Controller;
using Controller.Map;
using Data;
using Model;
using UnityEngine;
using Utils;
using View.Buildings;
using View.Buildings.Tier1;
using View.Handlers;
using View.Tiles.Gameplay;

namespace View.Animals
{
    public class AnimalInteractionSlot : MonoBehaviour
    {

        [SerializeField]
        private InteractionSlotTag interactionTag;
        public InteractionSlotTag InteractionTag => interactionTag;

        /// <summary>
        /// Found once in Awake and never updated, so moving the slot later does not change its
        /// tile. It stays null if no map controller existed at Awake.
        /// </summary>
        private GameplayTile tile;
        public GameplayTile Tile => tile;
        
        public bool isOccupied;
        public ViewAnimalIndividual currentAnimal;

        #region Unity Callbacks

        private void Awake()
        {
            SetGameplayTile();

            // Slots without a tile are never registered; OnDestroy mirrors these checks before
            // unregistering.
            if (MonoSingleton<AnimalInteractionSlotHandler>.Instance)
            {
                if (tile != null)
                {
                    MonoSingleton<AnimalInteractionSlotHandler>.Instance.AddInteractionSlot(this);
                }
            }
        }

        private void OnDestroy()
        {
            if (MonoSingleton<AnimalInteractionSlotHandler>.Instance)
            {
                if (tile != null)
                {
                    MonoSingleton<AnimalInteractionSlotHandler>.Instance.RemoveInteractionSlot(this);
                }
            }
        }
        
        #endregion

        public Vector3 GetSlotPosition()
        {
            return transform.position;
        }
        
        public void SetInteractionTag(InteractionSlotTag newTag)
        {
            interactionTag = newTag;
        }
        
        private void SetGameplayTile()
        {
            if (MonoSingleton<MapController>.Instance)            
            {
                // Coordinates are rounded, then clamped to 0..size-1. For example, on a 64-cell
                // map a slot at x = -0.4 or x = 70 still maps to edge cells 0 and 63.
                var x = Mathf.RoundToInt(transform.position.x);
                if (x < 0) x = 0;
                if (x >= MonoSingleton<MapController>.Instance.MapState.size) x = MonoSingleton<MapController>.Instance.MapState.size - 1;
                var z = Mathf.RoundToInt(transform.position.z);
                if (z < 0) z = 0;
                if (z >= MonoSingleton<MapController>.Instance.MapState.size) z = MonoSingleton<MapController>.Instance.MapState.size - 1;
                tile = MonoSingleton<MapController>.Instance.GetGameplayTile(x, z);
            }            
        }

        /// <summary>
        /// Requires a tile. When that tile is a skyscraper, it must carry a ViewSkyscraper and the
        /// animal an AnimalTransparency. The coroutine is started by name with 2 as its argument.
        /// </summary>
        public void OccupySlot(ViewAnimalIndividual animal)
        {
            isOccupied = true;
            currentAnimal = animal;
            
            if (tile.type.IsSkyscraper())
            {
                if (tile.Building.GetComponent<ViewSkyscraper>().IsTransparent)
                {
                    currentAnimal.GetComponent<AnimalTransparency>().StartCoroutine("TurnTransparent", 2f);
                }
            }
        }
        
        /// <summary>
        /// Must follow OccupySlot, since it reads currentAnimal before clearing it. The fade back
        /// runs for any tile, as long as the animal has an AnimalTransparency.
        /// </summary>
        public void FreeSlot()
        {
            isOccupied = false;
            
            if (currentAnimal.GetComponent<AnimalTransparency>())
            {
                currentAnimal.GetComponent<AnimalTransparency>().StartCoroutine("TurnOpaque", 2f);
            }
   
            currentAnimal = null;
        }
    }
}
