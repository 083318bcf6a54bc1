/*
 * Drives one shader-based progress bar and a percentage label for the first progression tier.
 * Create seeds the material's _Progress from the given state, clears its preview offset and adds
 * goal icons: Greenery when the map holds Wasteland or DirtySnow tiles, Ocean when it holds
 * DirtyOcean. Each Update call moves the shown value toward the live Tier1Progress at a capped
 * rate and rewrites the label. Project paints a preview offset and a projected label, and
 * HideProjection clears only the offset. The material's _Progress value is the one record of what
 * is displayed, read by both Update and Project.
 */
using System;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Model;
using Model.State;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using View.Handlers;
using Type = Model.Type;

namespace View.UiHelpers.ProgressUIs
{
    [Serializable]
    public class Tier1ProgressUI : IProgressionUI
    {
        /// <summary>
        /// Property IDs are looked up once, so the per-call SetFloat and GetFloat use integer IDs
        /// instead of string lookups.
        /// </summary>
        private static readonly int Progress = Shader.PropertyToID("_Progress");
        private static readonly int PreviewOffset = Shader.PropertyToID("_PreviewOffset");

        [SerializeField]
        private Image tier1ProgressImage;
        [SerializeField]
        private TextMeshProUGUI tier1ProgressPercent;
        [SerializeField]
        private Transform iconParent;

        public void Create(ProgressionState progressionState)
        {
            tier1ProgressImage.material.SetFloat(Progress, progressionState.Tier1Progress);
            tier1ProgressImage.material.SetFloat(PreviewOffset, 0);
            // Either dirty land type adds the same Greenery icon, and at most one icon per branch
            // is added per Create call.
            if (MonoSingleton<MapController>.Instance.MapState.CountOfType(Type.Wasteland) > 0 || MonoSingleton<MapController>.Instance.MapState.CountOfType(Type.DirtySnow) > 0)
            {
                CreateIconForType(Type.Greenery);
            }
            if (MonoSingleton<MapController>.Instance.MapState.CountOfType(Type.DirtyOcean) > 0)
            {
                CreateIconForType(Type.Ocean);
            }
        }

        private void CreateIconForType(Type type)
        {
            var iconObj = new GameObject(type + " icon");
            var icon = iconObj.AddComponent<Image>();
            icon.sprite = ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetSpriteForType(type);
            var iconSize = 55;
            icon.rectTransform.SetLocalWidth(iconSize);
            icon.rectTransform.SetLocalHeight(iconSize);
            // The grid cell is set to the icon size on every call, so the layout group spaces each
            // icon at 55 by 55.
            iconParent.GetComponent<GridLayoutGroup>().cellSize = new Vector2(iconSize, iconSize);
            icon.transform.SetParent(iconParent);
        }

        public void Update()
        {
            // A rate of 0.1 per second means an empty-to-full bar takes ten seconds; at 60 frames
            // per second each call adds about 0.0017.
            float dif = 0.1f * Time.deltaTime;
            var target = GameController.Instance.GameState.progressionState.Tier1Progress;
            // The Min caps the rise at the target, and a lower target is applied at once: shown
            // 0.8 with a target of 0.5 gives 0.5 on this call.
            var flowVal = Mathf.Min(tier1ProgressImage.material.GetFloat(Progress) + dif, target);

            // Resetting the colour here undoes the projection green that Project sets.
            tier1ProgressPercent.color = MonoSingleton<ColorHandler>.Instance.defaultText;
            // Turkish puts the percent sign first: a flow value of 0.456 gives "45%" or "%45",
            // with the sign drawn at size 42.
            if (!StringsController.Instance.IsTurkish)
                tier1ProgressPercent.text = Mathf.FloorToInt(flowVal*100) + @"<size=42>%</size>";
            else
                tier1ProgressPercent.text = @"<size=42>%</size>" + Mathf.FloorToInt(flowVal * 100);

            tier1ProgressImage.material.SetFloat(Progress, flowVal);
        }

        public void Project(GameState projectedState)
        {
            // The difference is projected minus live progress, for example 0.6 − 0.5 = 0.1.
            var projectedDif = projectedState.progressionState.Tier1Progress -
                 GameController.Instance.GameState.progressionState.Tier1Progress;

            tier1ProgressImage.material.SetFloat(PreviewOffset, projectedDif);

            // The projected label builds on the displayed value, not the live target, so while the
            // bar is still animating it shows displayed plus difference.
            var projectedTarget = tier1ProgressImage.material.GetFloat(Progress) + projectedDif;

            // With no real change the label keeps its current text and default colour.
            if (!Mathf.Approximately(projectedDif, 0))
            {
                if (!StringsController.Instance.IsTurkish)
                    tier1ProgressPercent.text = Mathf.FloorToInt(projectedTarget * 100) + @"<size=42>%</size>";
                else
                    tier1ProgressPercent.text = @"<size=42>%</size>" + Mathf.FloorToInt(projectedTarget * 100);

                tier1ProgressPercent.color = MonoSingleton<ColorHandler>.Instance.projectionGreen;
            }

        }

        public void HideProjection()
        {
            // Only the bar offset is cleared; the label text and colour return to normal on the
            // next Update.
            tier1ProgressImage.material.SetFloat(PreviewOffset, 0);
        }
    }
}
