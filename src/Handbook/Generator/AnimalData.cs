/*
 * A serializable animal record with an identifier, a region, and a flag for whether the animal
 * starts locked. It holds two parallel sets of display data: a title, body text, sidebar image,
 * icon and picture for the locked state, and the same five for the unlocked state.
 */
using UnityEngine;
using Model;

namespace Handbook.Generator
{
    [System.Serializable]
    public class AnimalData
    {
        [Header("Identifier")]
        public string Identifier;
        [Header("Region")]
        public Region region;
        [Header("Locked By Default")]
        public bool IsLockedByDefault;
        [Header("Locked Content")]
        public string LockedTitle;
        public string LockedContent;
        public Sprite LockedSidebarImage;
        public Sprite LockedAnimalIcon;
        public Sprite LockedAnimalImage;
        [Header("Unlocked Content")]
        public string Title;
        public string Content;
        public Sprite SidebarImage;
        public Sprite AnimalIcon;
        public Sprite AnimalImage;
    }
}
