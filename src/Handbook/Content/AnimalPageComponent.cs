/*
 * Fills each animal entry on an animal page from its AnimalData. IsLockedByDefault decides whether
 * the entry shows the locked or the unlocked title, text and sprites. Title and content keys go
 * through StringsController.GetStringOrDefault before they are displayed. HandbookStateManager
 * calls SetAnimalContent on every rebuild, so clearing the lock flag and rebuilding swaps in the
 * unlocked content.
 */
using Utils;

namespace Handbook.Content
{
    using Controller;
    using Generator;
    using UnityEngine;

    public class AnimalPageComponent : PageComponent
    {
        public AnimalContent[] Animals;
        
        public void SetAnimalContent()
        {
            for (var animalIndex = 0; animalIndex < Animals.Length; animalIndex++)
            {
                var animal = Animals[animalIndex];
                var animalData = animal.AnimalData;
				if (animalData.IsLockedByDefault)
				{
					PopulateAnimalComponents(animal, animalData.LockedTitle, animalData.LockedContent, animalData.LockedAnimalImage, animalData.LockedSidebarImage, animalData.LockedAnimalIcon, true);
				}
				else
				{
					PopulateAnimalComponents(animal, animalData.Title, animalData.Content, animalData.AnimalImage, animalData.SidebarImage, animalData.AnimalIcon);
				}
			}
		}

		private void PopulateAnimalComponents(AnimalContent animal, string title, string content, Sprite animalImage, Sprite sidebarImage,
                Sprite animalIcon, bool isLocked = false)
		{
			animal.Title.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault(title);
			animal.Content.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault(content);
			animal.AnimalImage.sprite = animalImage;
			animal.AnimalIcon.sprite = animalIcon;
			animal.SidebarImage.sprite = sidebarImage;
            if (isLocked)
            {
                return;
            }
            // Only unlocked entries point the sidebar's RegionLinkButton at the animal's region. A
            // locked entry leaves the button with whatever region it already had.
            animal.SidebarImage.gameObject.GetComponent<RegionLinkButton>().region = animal.AnimalData.region;
        }
    }
}
