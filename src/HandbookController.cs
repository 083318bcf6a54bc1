/*
 * Scene-wide singleton that hands handbook page requests to its serialized HandbookStateManager.
 * Each SetPageFromObject overload passes its Type, AnimalType, Region or string reference on to
 * the manager unchanged.
 */
using Handbook.Content;
using Model;
using UnityEngine;
using Utils;

public class HandbookController : MonoSingleton<HandbookController>
{
    [SerializeField] private HandbookStateManager _handbookStateManager;

    public HandbookStateManager HandbookStateManager()
    {
        return _handbookStateManager;
    }

    public void SetPageFromObject(Type reference)
    {
        HandbookStateManager().SetPageFromObject(reference);
    }

    public void SetPageFromObject(AnimalType reference)
    {
        HandbookStateManager().SetPageFromObject(reference);
    }

    public void SetPageFromObject(Region reference)
    {
        HandbookStateManager().SetPageFromObject(reference);
    }

    public void SetPageFromObject(string reference)
    {
        HandbookStateManager().SetPageFromObject(reference);
    }
}
