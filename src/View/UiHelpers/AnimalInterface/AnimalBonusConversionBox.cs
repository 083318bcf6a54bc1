/*
 * Shows one conversion. For each input type it clones the output image into the inputs holder and
 * gives the clone that type's sprite and hover name key, both looked up in the shared
 * UiPrefabObjectsHolder asset. It then sets the output image itself to the output type.
 */
using Data;
using Framework;
using UnityEngine;
using UnityEngine.UI;
using View.HandbookPrototype;

namespace View.UiHelpers.AnimalInterface
{
    public class AnimalBonusConversionBox : MonoBehaviour
    {
        [SerializeField] private RectTransform inputsHolder;
        [SerializeField] private Image output;

        public void Populate(AnimalTileConversionData conversionData)
        {
            // clear input holder
            inputsHolder.DestroyChildren();

            // Populate input holder
            foreach (var inputType in conversionData.inputTypes)
            {
                // The output image is the template for every input icon, so it must carry an
                // IconHover component or the name key line throws. The clone's sprite and key are
                // overwritten, so the output's earlier look never carries over to the inputs.
                var imageInstance = Instantiate(output, inputsHolder);
                imageInstance.sprite = ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetSpriteForType(inputType);
                imageInstance.GetComponent<IconHover>().nameKey = ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetObjectForType(inputType).GetComponent<IconHover>().nameKey;
            }

            // Populate output
            output.sprite = ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetSpriteForType(conversionData.outputType);
            output.GetComponent<IconHover>().nameKey = ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetObjectForType(conversionData.outputType).GetComponent<IconHover>().nameKey;
        }
    }
}
