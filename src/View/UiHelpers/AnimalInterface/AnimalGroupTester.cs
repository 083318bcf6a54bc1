/*
 * Test gives the panel's target group two random happiness values between 0 and 1, then
 * repopulates the panel to show them.
 */
using UnityEngine;

namespace View.UiHelpers.AnimalInterface
{
    public class AnimalGroupTester : MonoBehaviour
    {
        [SerializeField] private AnimalGroupPanel animalGroupPanel;

        public void Test()
        {
            animalGroupPanel.TargetGroup.AnimalGroup.SetHappiness(Random.Range(0f, 1f), Random.Range(0f, 1f));
            animalGroupPanel.Populate(animalGroupPanel.TargetGroup.AnimalGroup);
        }
    }
}
