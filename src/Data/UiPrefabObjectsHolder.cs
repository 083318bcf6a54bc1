/*
 * Singleton asset of UI prefabs, icons and sprites, with lookups from building types, resources,
 * powers and tier-3 progression kinds to the matching asset. Icon lookups scan serialized lists
 * and return the first match, giving null when nothing matches except for resources, which throw.
 * Tutorial videos are kept as a flat clip list whose file names encode type and region. The first
 * GetVideoForType call groups them into per-type, per-region entries cached in _typeVideos, then
 * picks an entry by rocket stage, by current region, or by a temperate fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Controller;
using Framework;
using Lib.Powers;
using Menus.MenuElements;
using Model;
using Model.Buildings;
using Model.State;
using OneLine;
using Shapes;
using UnityEngine;
using UnityEngine.Video;
using View;
using View.Buildings;
using View.UiHelpers;
using View.UiHelpers.BuildingIndicators;
using Power = Lib.Powers.Power;
using Type = Model.Type;

namespace Data
{
    [CreateAssetMenu(fileName = "New Ui Holder", menuName = "Terra Nil/New Ui Holder")]
    public class UiPrefabObjectsHolder : ScriptableObjectSingleton<UiPrefabObjectsHolder>
    {
        [Serializable]
        public struct AnimalIcon
        {
            public AnimalType type;
            public GameObject gameObject;
            public Sprite sprite;
        }

        [Serializable]
        public struct ClimateIcons
        {
            public GameObject tempUpIcon;
            public GameObject tempDownIcon;
            public GameObject humUpIcon;
            public GameObject humDownIcon;
        }

        [Serializable]
        public struct ResourceIcon
        {
            public Resource resource;
            public GameObject gameObject;
            public Sprite sprite;
        }

        [Serializable]
        private struct TypeIcon
        {
            public Model.Type type;
            public GameObject gameObject;
            public Sprite sprite;
        }

        [Serializable]
        private struct TypeVideo
        {
            public Model.Type type;
            public Model.Region region;
            public List<VideoClip> videos;
        }

        [SerializeField]
        [OneLineWithHeader]
        private List<TypeIcon> typeIcons;

        [SerializeField]
        [OneLineWithHeader]
        private List<ResourceIcon> resourceIcons;

        /// <summary>
        /// Hidden in the inspector. Each clip's type and region are parsed from its name rather
        /// than set per entry.
        /// </summary>
        [SerializeField, HideInInspector]
        private List<VideoClip> tutorialVideos;
        /// <summary>
        /// Not serialized, and stays null until GetVideoForType first builds it.
        /// </summary>
        private List<TypeVideo> _typeVideos;

        [SerializeField] private List<Power> powerPrefabs;

        [SerializeField]
        public ClimateIcons climateIcons;
        [SerializeField]
        public AlertArrow buildingArrow;
        [SerializeField]
        public AlertArrow sadAnimalArrow;
        [SerializeField]
        public ConnectivityIndicator connectivityIndicator;
        [SerializeField]
        public DredgeIndicator dredgeIndicator;

        [SerializeField]
        public Sprite smallExcavatorSprite;
        
        [SerializeField]
        public Sprite noBuildingSprite; 

        [SerializeField]
        public BuildingButtonUnlockConditionBlocker buttonUnlockConditionBlockerPrefab;
        
        public BuildingButton buildingButtonPrefab;
        public ExtraBuildingsHoverButton extraBuildingsHoverButton;
        public ExtraBuildingsPanel extraBuildingsPanel;
        public ConfirmationDialog confirmationDialogPrefab;
        public Polyline lineIndicatorPrefab;
        public ParabolicLine parabolicLinePrefab;
        
        public Sprite tier3RocketSprite;
        public Sprite tier3RecyclingSprite;
        public Sprite tier3SeedbankSprite;
        public Sprite tier3AnimalsSprite;
        
        public Sprite biodiversitySprite;
        
        public GameObject tier3AnimalsButton;
        

        private void InitializeTutorialVideos()
        {
            _typeVideos = new List<TypeVideo>();
            var phase2 = new List<TypeVideo>();
            
            foreach (VideoClip videoClip in tutorialVideos)
            {
                // A name is split on underscores. The first part, with every '@' removed, is
                // parsed as a type, and the second part as a region, so a name needs at least one
                // underscore. For a clip named A@_B_Phase2, the type text is A and the region text
                // is B.
                string[] split = videoClip.name.Split(char.Parse("_"));
                string typeName = Regex.Replace(split[0], "@", "");
                string regionName = split[1];

                // A failed TryParse leaves the enum's default value rather than skipping the clip.
                Type.TryParse(typeName, out Type type);
                Region.TryParse(regionName, out Region region);
                
                var typeVideo = new TypeVideo {type = type, region = region, videos = new List<VideoClip>()};
                typeVideo.videos.Add(videoClip);

                // This repairs phase 2 videos to map them back over onto the same type.
                if (videoClip.name.Contains("Phase2"))
                {
                    // Phase-2 clips are held back so they can be appended after every base clip is
                    // in place.
                    phase2.Add(typeVideo);
                }
                else
                {
                    _typeVideos.Add(typeVideo);
                }
            }

            foreach (var phase2TypeVideo in phase2)
            {
                foreach (var typeVideo in _typeVideos)
                {
                    // TypeVideo is a struct, but its videos list is shared by reference, so adding
                    // through the loop copy updates the cached entry. A phase-2 clip whose type
                    // and region match no base clip is dropped.
                    if(phase2TypeVideo.type == typeVideo.type 
                       && phase2TypeVideo.region == typeVideo.region)
                        typeVideo.videos.Add(phase2TypeVideo.videos[0]);
                }
            }
        }

        public List<GameObject> GetRequiredIconsForBuilding(Type buildingType)
        {
            // A fresh building from the factory supplies the display data that lists what the
            // building needs.
            Building building = BuildingFactory.CreateBuilding(buildingType);
            // The set keeps each icon object once, even if a resource and a type map to the same
            // object.
            HashSet<GameObject> outObjects = new HashSet<GameObject>();
            BuildingData.DisplayData displayData = building.BuildingData.GetDisplayDataForMission();
            foreach (ResourceIcon resourceIcon in resourceIcons)
            {
                if (displayData.displayedRequiredResources.Contains(resourceIcon.resource))
                {
                    outObjects.Add(resourceIcon.gameObject);
                }
            }

            foreach (TypeIcon typeIcon in typeIcons)
            {
                if (displayData.displayedRequiredTypes.Contains(typeIcon.type))
                {
                    outObjects.Add(typeIcon.gameObject);
                }
            }

            return outObjects.ToList();
        }

        public List<GameObject> GetProvidedIconsForBuilding(Type buildingType)
        {
            // Mirrors GetRequiredIconsForBuilding, but reads the provided resources and types.
            Building building = BuildingFactory.CreateBuilding(buildingType);
            HashSet<GameObject> outObjects = new HashSet<GameObject>();
            BuildingData.DisplayData displayData = building.BuildingData.GetDisplayDataForMission();
            foreach (ResourceIcon resourceIcon in resourceIcons)
            {
                if (displayData.displayedProvidedResources.Contains(resourceIcon.resource))
                {
                    outObjects.Add(resourceIcon.gameObject);
                }
            }

            foreach (TypeIcon typeIcon in typeIcons)
            {
                if (displayData.displayedProvidedTypes.Contains(typeIcon.type))
                {
                    outObjects.Add(typeIcon.gameObject);
                }
            }

            return outObjects.ToList();
        }

        public GameObject GetObjectForType(Type type)
        {
            // The first match wins, and an unconfigured type yields null.
            foreach (TypeIcon typeIcon in typeIcons)
            {
                if (typeIcon.type == type)
                    return typeIcon.gameObject;
            }

            return null;
        }

        public Sprite GetSpriteForType(Type type)
        {
            foreach (TypeIcon typeIcon in typeIcons)
            {
                if (type == typeIcon.type)
                    return typeIcon.sprite;
            }

            return null;
        }

        public Sprite GetCityTier3ProgressionSprite(ProgressionState.Tier3ProgressionType progressionType)
        {
            switch (progressionType)
            {
                case ProgressionState.Tier3ProgressionType.Recycling:
                    return tier3RecyclingSprite;
                case ProgressionState.Tier3ProgressionType.Animals:
                    return tier3AnimalsSprite;
                case ProgressionState.Tier3ProgressionType.Rocket:
                    return tier3RocketSprite;
                case ProgressionState.Tier3ProgressionType.Seedbank:
                    return tier3SeedbankSprite;
                // Any other progression kind has no sprite.
                default:
                    return null;
            }
        }

        public List<VideoClip> GetVideoForType(Type type)
        {
            // Builds the grouped video cache on first use.
            if (_typeVideos == null)
            {
                InitializeTutorialVideos();
            }

            // A new list is returned on each call, so callers may change it without touching the
            // cache.
            List<VideoClip> videoClips = new List<VideoClip>();

            // Every rocket stage shows the first RocketStage1 entry found, whatever its region. If
            // no such entry exists, the region search below still runs.
            if (type.IsRocketStage())
            {
                foreach (TypeVideo typeVideo in _typeVideos)
                {
                    if (typeVideo.type == Type.RocketStage1)
                    {
                        videoClips.AddRange(typeVideo.videos);
                        return videoClips;
                    }
                }
            }

            foreach (TypeVideo typeVideo in _typeVideos)
            {
                // Otherwise the entry for the type in the current game region is preferred, which
                // needs a GameController instance.
                if (type == typeVideo.type && GameController.Instance.Region == typeVideo.region)
                {
                    videoClips.AddRange(typeVideo.videos);
                    return videoClips;
                }
            }

            foreach (TypeVideo typeVideo in _typeVideos)
            {
                // Failing that, the temperate entry is used with a warning. Null is returned when
                // the type has no video at all.
                if (type == typeVideo.type && typeVideo.region == Region.Temperate)
                {
                    videoClips.AddRange(typeVideo.videos);
                    Debug.LogWarning("Defaulting tutorial video to temperate");
                    return videoClips;
                }
            }

            return null;
        }

        public ResourceIcon GetIconForResource(Resource resource)
        {
            foreach (ResourceIcon resourceIcon in resourceIcons)
            {
                if (resourceIcon.resource == resource)
                    return resourceIcon;
            }

            // Unlike the other lookups, a missing resource throws IndexOutOfRangeException instead
            // of returning a default.
            throw new IndexOutOfRangeException();
        }

        public Power GetPrefabForPower(Model.Power powerType)
        {
            foreach (Power power in powerPrefabs)
            {
                // Matched on each prefab's powerType, giving null when no prefab has it.
                if (power.powerType == powerType)
                    return power;
            }

            return null;
        }
    }
}
