/*
 * Picks a caption for a captured photo. Awake loads the DescriptionsParams asset once from
 * Resources. GetDescription tests every description condition against the capture and keeps those
 * whose constraints all hold. It then asks the params for the match with the most conditions and
 * turns its key into text through StringsController when one exists.
 */
using System.Collections.Generic;
using Controller;
using Photography.Descriptions.DescriptionConditions;
using UnityEngine;

namespace Photography.Descriptions
{
    /// <summary>
    /// Writes the caption of a photo: of the description conditions that the capture meets, the
    /// one with the most constraints wins, and its localised text is the caption.
    /// </summary>
    public class PhotoDescriptionChecker : MonoBehaviour
    {
        private const string DescriptionsParamsPath = "PhotoDescriptions";

        private DescriptionsParams descriptionsParams;

        private void Awake()
        {
            var found = Resources.LoadAll<DescriptionsParams>(DescriptionsParamsPath);
            // Only the first asset in the folder is used. With none, the field stays null, and an
            // error is logged here at wake and again on each GetDescription call.
            descriptionsParams = found != null && found.Length > 0 ? found[0] : null;
            DescriptionsParamsAvailable();
        }

        /// <summary>
        /// Empty when no condition matches or no descriptions are loaded.
        /// </summary>
        public string GetDescription(CapturedImageData imageData)
        {
            if (!DescriptionsParamsAvailable() || descriptionsParams.DescriptionConditions == null)
            {
                return string.Empty;
            }

            var matching = new List<DescriptionCondition>();
            foreach (var condition in descriptionsParams.DescriptionConditions)
            {
                // Null entries in the conditions list are skipped rather than failing the whole
                // check.
                if (condition != null && Matches(condition, imageData))
                {
                    matching.Add(condition);
                }
            }

            if (matching.Count == 0)
            {
                return string.Empty;
            }

            var chosen = descriptionsParams.GetDescriptionWithMostConditions(matching);
            var strings = StringsController.Instance;
            // Without a strings controller, the raw localisation key is returned in place of the
            // text.
            return strings ? strings.GetStringOrDefault(chosen.LocalisedKey) : chosen.LocalisedKey;
        }

        private static bool Matches(DescriptionCondition condition, CapturedImageData imageData)
        {
            // A condition matches only when all four constraints hold; the && chain stops at the
            // first that fails.
            return IsMet(condition.MissionKey, imageData)
                   && IsMet(condition.PrimaryTileType, imageData)
                   && IsMet(condition.ModelTypeConstraint, imageData)
                   && IsMet(condition.AnimalHerdConstraint, imageData);
        }

        private static bool IsMet(ConditionConstraint constraint, CapturedImageData imageData)
        {
            // A missing constraint counts as met, the same as one that is not included.
            return constraint == null || constraint.IsMet(imageData);
        }

        private bool DescriptionsParamsAvailable()
        {
            if (descriptionsParams != null)
            {
                return true;
            }

            Debug.LogError(
                $"ERROR: Unable to find : DescriptionsParams. [PhotoDescriptionChecker] will not function. Check the folder {DescriptionsParamsPath}");
            return false;
        }
    }
}
