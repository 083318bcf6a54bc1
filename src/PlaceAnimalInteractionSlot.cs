/*
 * Creates an AnimalInteractionSlot object at this transform's position, under the same parent, and
 * gives it this component's interaction tag; without a parent it only logs a warning.
 */
using UnityEngine;
using View.Animals;

public class PlaceAnimalInteractionSlot : MonoBehaviour
{
    public InteractionSlotTag interactionTag;

    public void PlaceSlot()
    {
        if(transform.parent)
        {
            GameObject go = Instantiate(new GameObject("AnimalInteractionSlot"), transform.position, Quaternion.identity, transform.parent);
            AnimalInteractionSlot slot = go.AddComponent<AnimalInteractionSlot>();
            slot.SetInteractionTag(interactionTag);
        }
        else
        {
            Debug.LogWarning("No parent found to place an interaction slot in!");
        }
    }
}
