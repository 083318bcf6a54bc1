/*
 * Shows the load state of stamp data in a debug panel built on DebugOnGui. Awake runs the base
 * setup, then loads a StampParams asset from Resources and records whether it was found.
 * DrawDebugInfo reports that result. When the asset exists it also reports whether its condition
 * list is null, empty or filled, and whether its condition dictionary is null or how many items it
 * holds, along with its Ready flag.
 */
using Photography.Stamps;
using UnityEngine;

using Object = UnityEngine.Object;

namespace RenmeVia
{
    public class DebugStamps : DebugOnGui
    {
        private const string StampParamsAssetPath = "Stamps/Stamps";

        private StampParams stampParams = null;

        private bool didLoad = false;

        protected override void Awake()
        {
            // The base call creates the shared GUIStyle that the heading and property labels below
            // depend on.
            base.Awake();

            // Resources.Load returns null when no StampParams asset exists at this path, which
            // leaves didLoad false.
            stampParams = Resources.Load<StampParams>(StampParamsAssetPath);

            if (stampParams != null)
            {
                didLoad = true;
            }
        }

        protected override void DrawDebugInfo()
        {
            base.DrawDebugInfo();

            this.DrawHeading("Stamp Debug");

            this.DrawProperty("Did Load ", this.didLoad.ToString());

            if (stampParams == null)
            {
                DrawHeading("No stamps found");
            }
            else
            {
                DrawHeading("Stamp Params found");

                if (stampParams.StampConditions == null)
                {
                    DrawHeading("Stamp conditions are NULL");
                }
                else
                {
                    DrawHeading("Stamp conditions are present");

                    if (stampParams.StampConditions.Count == 0)
                    {
                        DrawHeading("Stamp conditions are EMPTY");
                    }
                    else
                    {
                        DrawHeading($"Stamp conditions contain {stampParams.StampConditions.Count} conditions");
                    }
                }

                // The dictionary is checked separately from the condition list, so a filled list
                // with a null dictionary shows up as a mismatch.
                if (stampParams.stampConditionDictionary == null)
                {
                    DrawHeading("Stamp dictionary is null");
                }
                else
                {
                    DrawHeading($"Stamp dictionary is not null. contains {stampParams.stampConditionDictionary.Count} items, marked ready {stampParams.Ready}");
                }
            }

        }
    }
}
