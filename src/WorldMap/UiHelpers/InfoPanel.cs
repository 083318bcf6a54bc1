/*
 * Fills a details panel for one building button with its localized name, tag chips, required and
 * provided icons, a looping tutorial video and a short description. Populate rebuilds each section
 * from the item's BuildingData, taking strings from StringsController, icons from
 * UiPrefabObjectsHolder and clips from recordingData for the current game region. When clips
 * exist, the video player's loop event steps through them in order and wraps around. The panel
 * deactivates itself in Start, and BuildingPool shows and hides it from then on.
 */
using System.Collections.Generic;
using Controller;
using Data;
using Framework;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using Utils;

namespace WorldMap.UiHelpers
{

    public class InfoPanel : MonoBehaviour
    {
        [SerializeField] protected TextMeshProUGUI buildingName;
        [SerializeField] protected Transform tagsParent;
        [SerializeField] protected BuildingTag buildingTagPrefab;
        [SerializeField] protected TextMeshProUGUI requiresHeading;
        [SerializeField] protected TextMeshProUGUI providesHeading;
        [SerializeField] protected string requiresHeadingKey;
        [SerializeField] protected string providesHeadingKey;
        [SerializeField] protected Transform requiresParent;
        [SerializeField] protected Transform providesParent;
        [SerializeField] protected VideoPlayer buildingVideoPlayer;
        [SerializeField] protected TextMeshProUGUI buildingDescription;
        [SerializeField] protected Data.TutorialVideoRecoding.RecordingData recordingData;

        private BuildingPoolItem _targetItem;
        private List<VideoClip> _videos;
        /// <summary>
        /// Index into _videos of the clip now playing, reset to 0 on each Populate.
        /// </summary>
        private int _videoIndex;

        private void Start()
        {
            gameObject.SetActive(false);
        }

        public void Populate(BuildingPoolItem item, bool isUnlocked)
        {
            _targetItem = item;
            var data = item.buildingData;
            
            // The key is built from the type name, so a type whose ToString is Farm looks up
            // "Building.Farm.Name".
            buildingName.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault("Building." + data.buildingType.ToString() + ".Name");
            
            // Tags
            tagsParent.DestroyChildren();
            // The chips show the raw flag names from TagsToStrings, not localized strings.
            foreach (var tagString in TagsToStrings(data.tags))
            {
                Instantiate(buildingTagPrefab, tagsParent).SetLabel(tagString);
            }
            
            // Requirements
            requiresHeading.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault(requiresHeadingKey);
            requiresParent.DestroyChildren();
            foreach (var icon in ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetRequiredIconsForBuilding(data.buildingType))
            {
                Instantiate(icon, requiresParent);
            }

            // Provides
            providesHeading.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault(providesHeadingKey);
            providesParent.DestroyChildren();
            foreach (var icon in ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetProvidedIconsForBuilding(data.buildingType))
            {
                Instantiate(icon, providesParent);
            }

            _videoIndex = 0;
            _videos = recordingData.GetVideosForTypeAndRegion(data.buildingType, MonoSingleton<GameController>.Instance.Region);
            // With no clips configured, the player stops and Populate returns here, so the
            // description below keeps its previous text.
            if (_videos == null)
            {
                Debug.LogWarning($"No tutorial video configured for {data.buildingType}");
                if (buildingVideoPlayer.isPlaying)
                    buildingVideoPlayer.Stop();
                return;
            }
            else
            {
                // Removing before adding keeps a single LoopComplete subscription however often
                // Populate runs; extra handlers would each advance the index on every loop.
                buildingVideoPlayer.loopPointReached -= LoopComplete;
                buildingVideoPlayer.loopPointReached += LoopComplete;
                if (buildingVideoPlayer.isPlaying)
                    buildingVideoPlayer.Stop();
                PlayCurrentVideo();
            }
            
            // Description
            buildingDescription.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault("Building." + data.buildingType.ToString() + ".ShortDesc");
        }

        private void LoopComplete(VideoPlayer player)
        {
            // With three clips the index runs 0, 1, 2, 0 and so on; with one clip it stays at 0
            // and that clip replays.
            if (_videos.Count > 1)
            {
                _videoIndex++;
                if (_videoIndex >= _videos.Count)
                {
                    _videoIndex = 0;
                }
            }
            else
            {
                _videoIndex = 0;
            }
            
            PlayCurrentVideo();
        }

        private void PlayCurrentVideo()
        {
            buildingVideoPlayer.clip = _videos[_videoIndex];
            buildingVideoPlayer.Play();
        }

        private string[] TagsToStrings(BuildingData.Tags tags)
        {
            var output = new List<string>();
            
            // Flags are checked in a fixed order, so chips list the tiers first, then Power,
            // Utility, Biodiversity and Recycling, with one chip per flag set.
            if (tags.HasFlag(BuildingData.Tags.Tier1))
                output.Add("Tier1");
            if (tags.HasFlag(BuildingData.Tags.Tier2))
                output.Add("Tier2");
            if (tags.HasFlag(BuildingData.Tags.Tier3))
                output.Add("Tier3");
            if (tags.HasFlag(BuildingData.Tags.Power))
                output.Add("Power");
            if (tags.HasFlag(BuildingData.Tags.Utility))
                output.Add("Utility");
            if (tags.HasFlag(BuildingData.Tags.Biodiversity))
                output.Add("Biodiversity");
            if (tags.HasFlag(BuildingData.Tags.Recycling))
                output.Add("Recycling");

            return output.ToArray();
        }
    }
}
