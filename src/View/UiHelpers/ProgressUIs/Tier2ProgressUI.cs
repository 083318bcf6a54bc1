/*
 * Builds a circular progress display with one segment per entry in Tier2ProgressDict, each having
 * its own material copy, an icon, a hidden tick, an invisible hover collider and a divider line,
 * all rotated around uiParent. Create must run first because it fills _progressSegments and
 * _ticks, which Update, Project and HideProjection index by type. Update therefore relies on the
 * live dictionary keeping the keys seen in Create. Update animates each segment toward its live
 * progress and shows its tick past 1.001, and Project writes per-segment preview offsets scaled by
 * the segment count.
 */
using Controller;
using Data;
using Framework;
using Global;
using Model;
using Model.State;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Utils;
using View.Handlers;
using View.UiHelpers.Panels;
using Type = Model.Type;

namespace View.UiHelpers.ProgressUIs
{
    [Serializable]
    public class Tier2ProgressUI : IProgressionUI
    {
        private static readonly int Progress = Shader.PropertyToID("_Progress");
        private static readonly int PreviewOffset = Shader.PropertyToID("_PreviewOffset");
        private static readonly int Color = Shader.PropertyToID("_Color");
        private static readonly int ColorBg = Shader.PropertyToID("_ColorBg");
        private static readonly int PreviewCol = Shader.PropertyToID("_PreviewCol");
        private static readonly int Divisions = Shader.PropertyToID("_Divisions");

        //Custom Unity Inspector Variables
        public Transform uiParent;
        public CanvasScaler canvasScaler;
        public Image lineDivider;
        public Image segment;
        public Image tick;

        /// <summary>
        /// Filled once per type in Create; the tick images below use the same keys.
        /// </summary>
        Dictionary<Model.Type, Image> _progressSegments;
        Dictionary<Model.Type, Image> _ticks;

        /// <summary>
        /// Extra rotation in degrees shared by segments, icons, colliders and dividers so they stay
        /// aligned.
        /// </summary>
        int _offset;

        public void Create(ProgressionState progressionState)
        {
            var angleCounter = 0;

            // Segment angles use integer division: 4 types give 90 degrees, 3 give 120, and 7 give
            // 51, leaving 3 degrees uncovered. With no types, neither loop body runs, so no
            // division by zero happens.
            var divisionCounter = progressionState.Tier2ProgressDict.Keys.Count;
            _progressSegments = new Dictionary<Type, Image>();
            _ticks = new Dictionary<Type, Image>();

            // Four segments are turned 45 degrees; any other count starts at zero.
            _offset = progressionState.Tier2ProgressDict.Count == 4 ? 45 : 0;
            

            foreach (var typeProgress in progressionState.Tier2ProgressDict)
            {
                var progressSegment = UnityEngine.Object.Instantiate(segment, uiParent);
                // With four types the segments are rotated 45, 135, 225 and 315 degrees.
                progressSegment.rectTransform.rotation = Quaternion.Euler(0, 0, (angleCounter * (360 / divisionCounter)) + _offset);
                // Each segment gets its own material copy so progress, colours and offsets differ
                // per type; a shared material would make every segment show the last values set.
                progressSegment.material = new Material(segment.material);
                progressSegment.material.SetFloat(Progress, progressionState.Tier2Progress(typeProgress.Key));
                progressSegment.material.SetFloat(PreviewOffset, 0);
                // The shader receives the total count so each segment can draw its share of the
                // circle.
                progressSegment.material.SetInt(Divisions, divisionCounter);
                var blocks = MonoSingleton<ColorHandler>.Instance.GetColorsForType(typeProgress.Key);
                // With no colour entry for the type, the segment keeps the colours copied from the
                // template material.
                if (blocks != null)
                {
                    progressSegment.material.SetColor(Color, blocks.Value.fGColor);
                    progressSegment.material.SetColor(ColorBg, blocks.Value.bGColor);
                    progressSegment.material.SetColor(PreviewCol, blocks.Value.prevColor);
                }

                _progressSegments[typeProgress.Key] = progressSegment;

                //Creating required icon
                var iconObj = new GameObject(typeProgress.Key + " icon");
                var icon = iconObj.AddComponent<Image>();
                icon.sprite = ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetSpriteForType(typeProgress.Key);
                var iconSize = 55;
                icon.rectTransform.SetLocalWidth(iconSize);
                icon.rectTransform.SetLocalHeight(iconSize);
                icon.transform.SetParent(uiParent);
        
                // Trace for four types: index 0 gives −(0 − 45) − 45 = 0, placing the icon at (0,
                // 45); index 1 gives −(90 − 45) − 45 = −90, placing it at (−45, 0).
                var segmentAngle = -((angleCounter * (360 / divisionCounter) ) - (180 / divisionCounter)) - _offset;
                var xPos = 45 * Mathf.Sin(segmentAngle * Mathf.Deg2Rad);
                var zPos = 45 * Mathf.Cos(segmentAngle * Mathf.Deg2Rad);
                icon.rectTransform.localPosition = new Vector3(xPos, zPos);

                //Creating tick
                var tickPosition = icon.transform.position.PlusY(-5f);
                var tickInstance = UnityEngine.Object.Instantiate(tick, tickPosition, Quaternion.identity, uiParent);
                var tickImage = tickInstance.GetComponent<Image>();
                // Ticks start hidden; Update toggles them from live progress.
                tickImage.enabled = false;
                _ticks[typeProgress.Key] = tickImage;

                // A transparent, sprite-less image acts only as a hover area, and its
                // GoalSegmentOnHover gets this segment's transform, its type and the key
                // Tier2Biome.
                var hoverObj = new GameObject(typeProgress.Key + " collider");
                var hover = hoverObj.AddComponent<Image>();
                var goalPopup = hoverObj.AddComponent<GoalSegmentOnHover>();
                goalPopup.toScale = progressSegment.transform;
                goalPopup.type = typeProgress.Key;
                goalPopup.key = "Tier2Biome";
                hover.sprite = null;
                hover.color = UnityEngine.Color.clear;
                // The collider is a 105-unit square pivoted at its top-left corner and rotated 90
                // degrees past the segment angle.
                var segmentColliderSize = 210 / 2;
                hover.rectTransform.pivot = new Vector2(0, 1);
                //setting to half because the pivot is the top left corner
                hover.rectTransform.SetLocalWidth(segmentColliderSize);
                hover.rectTransform.SetLocalHeight(segmentColliderSize);
                hover.rectTransform.rotation = Quaternion.Euler(0, 0, (angleCounter * (360 / divisionCounter)) + 90 +_offset);
                hover.transform.SetParent(uiParent);

                // The local position is set after parenting, so the pivot lands on the parent's
                // centre.
                hover.rectTransform.localPosition = new Vector3(0, 0);

                angleCounter += 1;
            }

            // Dividers are created in a second pass, after all segments and icons, so they come
            // later in sibling order and draw on top.
            angleCounter = 0;

            foreach (var typeProgress in progressionState.Tier2ProgressDict)
            {
                var parent = UnityEngine.Object.Instantiate(lineDivider, uiParent);
                // Dividers use the same angle as the hover colliders, marking the segment borders.
                parent.rectTransform.rotation = Quaternion.Euler(0, 0, (angleCounter * (360 / divisionCounter)) + 90 + _offset);
                angleCounter += 1;
            }
        }

        public void Update()
        {
            // Twice the rate of the other tiers: a full segment fills in five seconds.
            float dif = 0.2f * Time.deltaTime;

            foreach (var type in MonoSingleton<GameController>.Instance.GameState.progressionState.Tier2ProgressDict)
            {
                var flowVal = _progressSegments[type.Key].material.GetFloat(Progress);
                var target = MonoSingleton<GameController>.Instance.GameState.progressionState.Tier2Progress(type.Key);
                // The threshold is strictly above 1.001, so progress of exactly 1 shows no tick.
                // AchieveBiome is called on every Update while the type stays above it.
                if (target > 1.001f)
                {
                    //showing tick
                    _ticks[type.Key].enabled = true;
                    MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.AchieveBiome(type.Key);
                }
                else
                {
                    //not showing tick
                    _ticks[type.Key].enabled = false;
                }
               

                // The Min caps the rise at the target; a lower target is applied immediately.
                var flowTarget = Mathf.Min(flowVal + dif, target);
                _progressSegments[type.Key].material.SetFloat(Progress, flowTarget);
            }
        }

        public void Project(GameState projectedState)
        {
            foreach (var type in _progressSegments)
            {
                var projectedDif = projectedState.progressionState.Tier2Progress(type.Key) -
                     GameController.Instance.GameState.progressionState.Tier2Progress(type.Key);

                // The offset is divided by the live type count: a difference of 0.4 across four
                // types writes 0.1.
                _progressSegments[type.Key].material.SetFloat(PreviewOffset, projectedDif / GameController.Instance.GameState.progressionState.Tier2ProgressDict.Keys.Count);
            }
        }

        public void HideProjection()
        {
            foreach (var type in _progressSegments)
            {
                // Clears every segment's offset; the shown progress is left to Update.
                _progressSegments[type.Key].material.SetFloat(PreviewOffset, 0);
            }
        }
    }
}
