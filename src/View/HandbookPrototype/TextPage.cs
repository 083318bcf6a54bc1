/*
 * Fills a handbook page of localized texts listed as key/text pairs. Optionally, it lets an
 * overflowing primary description continue into a linked TextMeshPro component. Initialize writes
 * each text and replaces the pair array with the components the string lookups point to. It then
 * calls OnLanguageChanged, so the linked-text setup runs once immediately and again on every
 * language switch.
 */
using System;
using Controller;
using RenmeVia.PlatformHandlers;
using Utils;
using Utils.MonoBehaviourMethodExtensions;
using TMPro;
using UnityEngine;

namespace View.HandbookPrototype
{
    public class TextPage : HandbookPage
    {
        /// <summary>
        /// textGameObject is the fallback used to find the component when text is left empty.
        /// </summary>
        [Serializable]
        public struct TextKeyPair
        {
            public string key;
            public TextMeshProUGUI text;
            public GameObject textGameObject;
        }

        public TextKeyPair[] textKeyPairs;
        public bool useLinkedPages;

        public GameObject PrimaryDescriptionGameObject;

        public GameObject linkedTextComponentGameObject;

        public bool overrideArabicMargin;

        /// <summary>
        /// Margins in TextMeshPro's left, top, right, bottom order, chosen by whether the current
        /// language is Arabic. They only apply when overrideArabicMargin is set.
        /// </summary>
        public Vector4 defaultMargin = new(-10, 10, -10, 0);
        public Vector4 arabicMargin = new(-15, 10, -40, 0);

        public override void Initialize(bool updatePageNumbers)
        {
            base.Initialize(updatePageNumbers);

            // Pairs are structs, so edits to the local copy below never reach the array; a new
            // array is filled and assigned instead.
            var updatedTextKeyPairs = new TextKeyPair[textKeyPairs.Length];

            for (int i = 0; i < textKeyPairs.Length; i++)
            {
                TextKeyPair textKeyPair = textKeyPairs[i];

                if (textKeyPair.text == null)
                {
                    // When text was not assigned, textGameObject must hold a TextMeshProUGUI.
                    textKeyPair.text = textKeyPair.textGameObject.GetComponent<TextMeshProUGUI>();
                }

                var textStringLookup = textKeyPair.text.GetOrCreateStringLookup();
                
                // Uses the lookup refresh only when the font lookup replaces Arabic and the
                // language is not Arabic. Otherwise the text is set directly from the string
                // table.
                if (textStringLookup.FontLookup.ReplaceArabic && !StringsController.Instance.IsArabic)
                {
                    textStringLookup.UpdateKeyAndRefresh(textKeyPair.key);
                }
                else
                {
                    textKeyPair.text.text = StringsController.Instance.GetStringOrDefault(textKeyPair.key);
                }

                // Stores the component the lookup points to, which replaces the serialized
                // reference.
                var updatedTextKeyPair = new TextKeyPair()
                {
                    key = textKeyPair.key,
                    text = textStringLookup.text,
                    textGameObject = textStringLookup.text.gameObject
                };

                updatedTextKeyPairs[i] = updatedTextKeyPair;
            }

            textKeyPairs = updatedTextKeyPairs;
            
            // Runs the language-dependent setup once for the current language.
            OnLanguageChanged(StringsController.Instance.CurrentLanguage);
        }

        protected override void OnLanguageChanged(AvailableLanguages newLanguage)
        {
            base.OnLanguageChanged(newLanguage);
            if (useLinkedPages)
            {
                var description = PrimaryDescriptionGameObject.GetComponent<TextMeshProUGUI>();
                // The component SetUpFont returns is the one that gets linked and given margins.
                // The linked text copies its font, so the overflow renders in the same font.
                var primaryDescriptionTextMesh = StringsController.Instance.SetUpFont(description, true);

                var linkedTmpText = linkedTextComponentGameObject.GetComponent<TextMeshProUGUI>();
                linkedTmpText.font = primaryDescriptionTextMesh.font;

                // Text that overflows the primary description continues in the linked component.
                primaryDescriptionTextMesh.linkedTextComponent = linkedTmpText;

                if (overrideArabicMargin)
                {
                    if (newLanguage == AvailableLanguages.Arabic)
                    {
                        // Arabic text is reshaped with ArabicFixer before the margin is chosen.
                        primaryDescriptionTextMesh.text = ArabicSupport.ArabicFixer.Fix(primaryDescriptionTextMesh.text);
                    }
                    primaryDescriptionTextMesh.margin = StringsController.Instance.IsArabic ? arabicMargin : defaultMargin;
                }
            }
        }

        protected override string GetPageName()
        {
            return $"{pageNumber} Text Page {GetLRStr}";
        }

        void Init()
        {
            Initialize(true);
        }
    }
}
