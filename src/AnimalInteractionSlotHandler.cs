using System.Collections.Generic;
using Model;
using UnityEngine;
using Utils;
using View.Animals;
using View.Tiles.Gameplay;

/// <summary>
/// Knows every animal interaction slot in the scene (slots register themselves on their tile)
/// and finds the free slots of a kind on a set of tiles.
/// </summary>
public class AnimalInteractionSlotHandler : MonoSingleton<AnimalInteractionSlotHandler>
{
    private readonly Dictionary<Vector2Int, List<AnimalInteractionSlot>> _slotsByTile =
        new Dictionary<Vector2Int, List<AnimalInteractionSlot>>();

    private readonly HashSet<AnimalInteractionSlot> _slots = new HashSet<AnimalInteractionSlot>();

    /// <summary>
    /// The slot must already know its tile.
    /// </summary>
    public void AddInteractionSlot(AnimalInteractionSlot slot)
    {
        if (slot == null || slot.Tile == null || !_slots.Add(slot))
        {
            return;
        }

        var coords = new Vector2Int(slot.Tile.X, slot.Tile.Z);
        if (!_slotsByTile.TryGetValue(coords, out var slotsOnTile))
        {
            slotsOnTile = new List<AnimalInteractionSlot>();
            _slotsByTile.Add(coords, slotsOnTile);
        }
        slotsOnTile.Add(slot);
    }

    public void RemoveInteractionSlot(AnimalInteractionSlot slot)
    {
        if (slot == null || !_slots.Remove(slot))
        {
            return;
        }

        foreach (var slotsOnTile in _slotsByTile.Values)
        {
            if (slotsOnTile.Remove(slot))
            {
                break;
            }
        }
    }

    public bool HasInteractionSlot(AnimalInteractionSlot slot)
    {
        return slot != null && _slots.Contains(slot);
    }

    /// <summary>
    /// The unoccupied slots with the tag on the given tiles.
    /// </summary>
    public List<AnimalInteractionSlot> GetSlotsFromTileRange(InteractionSlotTag tag, IEnumerable<GameplayTile> tiles)
    {
        var found = new List<AnimalInteractionSlot>();
        if (tiles == null)
        {
            return found;
        }

        foreach (var tile in tiles)
        {
            if (tile != null)
            {
                AddFreeSlotsAt(new Vector2Int(tile.X, tile.Z), tag, found);
            }
        }
        return found;
    }

    /// <summary>
    /// The same for model tiles, e.g. an animal group's territory.
    /// </summary>
    public List<AnimalInteractionSlot> GetSlotsFromTileRange(InteractionSlotTag tag, IEnumerable<Tile> tiles)
    {
        var found = new List<AnimalInteractionSlot>();
        if (tiles == null)
        {
            return found;
        }

        foreach (var tile in tiles)
        {
            if (tile != null)
            {
                AddFreeSlotsAt(new Vector2Int(tile.x, tile.z), tag, found);
            }
        }
        return found;
    }

    private void AddFreeSlotsAt(Vector2Int coords, InteractionSlotTag tag, List<AnimalInteractionSlot> found)
    {
        if (!_slotsByTile.TryGetValue(coords, out var slotsOnTile))
        {
            return;
        }

        foreach (var slot in slotsOnTile)
        {
            // Slots destroyed without unregistering are skipped.
            if (slot && !slot.isOccupied && slot.InteractionTag == tag && !found.Contains(slot))
            {
                found.Add(slot);
            }
        }
    }
}
