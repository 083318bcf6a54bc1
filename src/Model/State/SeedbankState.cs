/*
 * Stores a player profile's seedbank: per-biome seed counts capped at NumTilesReqForBiome, the
 * missions whose satellites were saved, and captured mission images. The dictionaries live in
 * non-serialized fields and are mirrored into lists by Serialize, which also writes every image to
 * a per-profile folder. Deserialize rebuilds the counts and loads images by id from that folder.
 * The profile supplies the folder name, so it must be set, through the constructor or Deserialize,
 * before any image is saved or loaded. GetOverallProgress turns the counts into a fraction that
 * the tier-3 city progression reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Config;
using Global;
using UnityEngine;

namespace Model.State
{
    [Serializable]
    public class SeedbankState
    {
        [SerializeField] private List<Mission> missionsWithSatellites;
        /// <summary>
        /// Keyed by the image id, which is also the file name on disk.
        /// </summary>
        [NonSerialized] private Dictionary<string, MissionImageData> _missionImages;
        /// <summary>
        /// Ids of all known images, saved so that Deserialize knows which files to load.
        /// </summary>
        [SerializeField] private List<string> missionImageIds;

        /// <summary>
        /// Seeds per biome type; each count is capped when added through AddSeedsForBiome.
        /// </summary>
        [NonSerialized] private Dictionary<Type, int> _typeCounts;
        [SerializeField] private List<TypeCountPair> serializedTypeCounts;

        public const int NumTilesReqForBiome = 100;

        [NonSerialized] private PlayerProfileState _playerProfileState;

        public List<Mission> MissionsWithSatellites
        {
            get
            {
                return missionsWithSatellites;
            }
        }

        public SeedbankState(PlayerProfileState playerProfileState)
        {
            missionsWithSatellites = new List<Mission>();
            _typeCounts = new Dictionary<Type, int>();
            _missionImages = new Dictionary<string, MissionImageData>();
            missionImageIds = new List<string>();
            _playerProfileState = playerProfileState;
        }

        /// <summary>
        /// Resets the list of missions with saved satellites and clears collection types.
        /// </summary>
        public void Reset()
        {
            // Keys are set to zero rather than removed, so the number of biomes, and with it the
            // bank's capacity, stays the same; mission images are kept.
            foreach(var type in _typeCounts.Keys.ToArray())
            {
                _typeCounts[type] = 0;
            }
            
            missionsWithSatellites = new List<Mission>();
        }

        /// <summary>
        /// Gets the mission image data for the given mission.
        /// </summary>
        /// <param name="mission">The mission to get the image data for.</param>
        public MissionImageData? GetMissionImageData(Mission mission)
        {
            if (_missionImages == null)
            {
                return null;
            }

            // A linear scan that returns the first image for the mission; one mission can have
            // several images because each id is a new GUID.
            foreach(var pair in _missionImages)
            {
                if (pair.Value.mission == mission)
                {
                    return pair.Value;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Adds a new mission image to the seedbank.
        /// </summary>
        public void AddNewMissionImage(Mission mission, Texture2D image, Type[] types, bool saveToDisk)
        {
            // The raw texture bytes are stored as Base64 text so the image fits in a serializable
            // string.
            string encodedString = Convert.ToBase64String(image.GetRawTextureData());
            var id = Guid.NewGuid().ToString();

            var missionImage = new MissionImageData(mission, encodedString, image.width, image.format, types, id);
            if (_missionImages == null)
            {
                _missionImages = new Dictionary<string, MissionImageData>();
            }
            _missionImages.Add(id, missionImage);
            
            // An image not saved here is still written by the next Serialize call.
            if (saveToDisk)
            {
                SaveMissionImageDataToDisk(missionImage);
            }
        }
        
        /// <summary>
        /// Adds the given number of seeds to the given biome.
        /// </summary>
        public void AddSeedsForBiome(Type type, int value)
        {
            if (!_typeCounts.ContainsKey(type))
            {
                _typeCounts[type] = 0;
            }

            _typeCounts[type] += value;
            // Example: 95 seeds plus 10 leaves 100 rather than 105.
            _typeCounts[type] = Mathf.Min(NumTilesReqForBiome, _typeCounts[type]);
        }

        /// <summary>
        /// Adds the given number of seeds to all biomes.
        /// </summary>
        public void AddSeedsForAllBiomes(int value)
        {
            // Only biomes already in the dictionary receive seeds; a biome first gets an entry
            // through AddSeedsForBiome or Deserialize.
            foreach (var type in _typeCounts.Keys.ToArray())
            {
                _typeCounts[type] += value;
            }
        }

        /// <summary>
        /// Gets the number of seeds for the given biome.
        /// </summary>
        public int GetCountForBiome(Type type)
        {
            if (!_typeCounts.ContainsKey(type))
            {
                return 0;
            }

            return _typeCounts[type];
        }

        /// <summary>
        /// Gets the overall progress of the seedbank as a float between 0 and 1.
        /// </summary>
        public float GetOverallProgress()
        {
            // MaxReqToFillBank returns a float, so the final division is done in floating point;
            // e.g. three biomes with 100, 50 and 0 seeds give 150 / 300 = 0.5.
            int totalCountAcrossBiomes = 0;
            foreach (var seedPair in _typeCounts)
            {
                totalCountAcrossBiomes += seedPair.Value;
            }
            
            // divide count vs max req
            return totalCountAcrossBiomes / MaxReqToFillBank();
        }

        /// <summary>
        /// Returns true if the seedbank is full.
        /// </summary>
        public bool IsSeedbankFull()
        {
            return GetOverallProgress() >= 1;
        }

        private float MaxReqToFillBank()
        {
            // Capacity is the number of known biomes times 100.
            return _typeCounts.Count * NumTilesReqForBiome;
        }

        /// <summary>
        /// A struct that represents the information required to display a seedbank pair to the player.
        /// </summary>
        [Serializable]
        public struct MissionImageData
        {
            public Mission mission;
            public string base64EncodedString;
            /// <summary>
            /// Holds only the texture width, taken from image.width in AddNewMissionImage.
            /// </summary>
            public int textureSize;
            public TextureFormat textureFormat;
            public Type[] types;
            public string id;

            public MissionImageData(Mission mission, string base64EncodedString, int textureSize, TextureFormat textureFormat, Type[] types, string id)
            {
                this.mission = mission;
                this.base64EncodedString = base64EncodedString;
                this.textureSize = textureSize;
                this.textureFormat = textureFormat;
                this.types = types;
                this.id = id;
            }
        }
        
        /// <summary>
        /// Called when the state is serialized before writing to disk/save file.
        /// </summary>
        public void Serialize()
        {
            // Replaced each time, so only current entries are saved.
            serializedTypeCounts = new List<TypeCountPair>();
            foreach (var typeCount in _typeCounts)
            {
                serializedTypeCounts.Add(new TypeCountPair {type = typeCount.Key, count = typeCount.Value});
            }

            missionImageIds = new List<string>();
            foreach(var missionImagePair in _missionImages)
            {
                missionImageIds.Add(missionImagePair.Key);
                // Writing is skipped for ids already on disk, so existing image files are not
                // rewritten.
                SaveMissionImageDataToDisk(missionImagePair.Value);
            }
        }

        /// <summary>
        /// Called when the state is deserialized after reading from disk/save file.
        /// </summary>
        public void Deserialize(PlayerProfileState playerProfileState)
        {
            _playerProfileState = playerProfileState;
            
            // Rebuilt from the list; if a type appears twice, the last count wins.
            _typeCounts = new Dictionary<Type, int>();
            if (serializedTypeCounts != null)
            {
                foreach (var typeCount in serializedTypeCounts)
                {
                    _typeCounts[typeCount.type] = typeCount.count;
                }
            }

            if (_missionImages == null)
            {
                _missionImages = new Dictionary<string, MissionImageData>();
            }
            foreach(string id in missionImageIds)
            {
                // Images already in memory are kept. A failed load is logged and that id is left
                // out of the dictionary.
                if (!_missionImages.ContainsKey(id) && TryLoadMissionImageDataFromDisk(id, out MissionImageData missionImageData))
                {
                    _missionImages[id] = missionImageData;
                }
            }
        }

        private void SaveMissionImageDataToDisk(MissionImageData data)
        {
            // The directory constant is a format string filled with the profile name, which gives
            // one image folder per profile.
            string directoryPath = string.Format(GameConstants.SeedbankImagesDirectory, _playerProfileState.profileName);
            if(!IOManager<MissionImageData>.DoesFileExistInPath(directoryPath, data.id))
            {
                IOManager<MissionImageData>.SaveFile(directoryPath, data.id, data);
            }
        }


        private bool TryLoadMissionImageDataFromDisk(string id, out MissionImageData missionImageData)
        {
            // Any error, including the missing-file exception thrown below, is logged and turned
            // into a false result with a default value.
            try
            {
                string directoryPath = string.Format(GameConstants.SeedbankImagesDirectory, _playerProfileState.profileName);
                if(!IOManager<MissionImageData>.DoesFileExistInPath(directoryPath, id))
                {
                    throw new System.IO.FileNotFoundException($"Cannot find mission image data at path: {directoryPath}{id}");
                }

                missionImageData = IOManager<MissionImageData>.LoadFile(directoryPath + id);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                missionImageData = default;
                return false;
            }
        }

        /// <summary>
        /// Loads an image by id and also records its mission as having a satellite; the mission is
        /// added again even if it is already listed.
        /// </summary>
        public MissionImageData? DebugLoadAndAssignMissionImage(string id)
        {
            if (TryLoadMissionImageDataFromDisk(id, out MissionImageData missionImageData))
            {
                _missionImages[id] = missionImageData;
                missionsWithSatellites.Add(missionImageData.mission);
                return missionImageData;
            }
            return null;
        }

        /// <summary>
        /// Pair form of a biome count entry for the serialized list; ChangeValue adds the given
        /// amount to count.
        /// </summary>
        [Serializable]
        public struct TypeCountPair
        {
            public Type type;
            public int count;

            public void ChangeValue(int change)
            {
                count += change;
            }

            public override string ToString()
            {
                return string.Format("{0} = {1}", this.type, this.count);
            }
        }
    }
}
