/*
 * Singleton asset mapping tile types to a water floor texture, layer and tint. OnEnable flattens
 * the WaterElements array into _waterMapping, and GetWaterDataForType reads from it. Water
 * recycler stations and loading ports placed over ocean are sent to ocean water data instead of
 * their own type's entry.
 */
using System;
using System.Collections.Generic;
using Controller;
using Framework;
using Model;
using UnityEngine;
using UnityEngine.Serialization;
using View.Effects;
using View.Tiles.Gameplay;
using Type = Model.Type;

namespace Data
{
    public class WaterTextureHolder : ScriptableObjectSingleton<WaterTextureHolder>
    {
        [Serializable]
        public class WaterData
        {
            public Texture2D TextureFloor;
            public ShaderHelper.WaterLayer WaterLayer;
            
            [FormerlySerializedAs("Tint")]
            public Color FloorTint;
        }

        [Serializable]
        public struct WaterElement
        {
            public Type[] TileTypes;
            public WaterData WaterData;
        }

        public WaterElement[] WaterElements;

        private Dictionary<Type, WaterData> _waterMapping;
        /// <summary>
        /// Exposes the live dictionary, so changes made through it affect later lookups.
        /// </summary>
        public Dictionary<Type, WaterData> WaterMapping => _waterMapping;
    
        public WaterData GetWaterDataForType(GameplayTile gameplayTile)
        {
            // The override applies only while a GameController instance exists.
            if (GameController.Instance)
            {
                if (gameplayTile.type == Type.WaterRecyclerStation || gameplayTile.type == Type.LoadingPort)
                {
                    if (gameplayTile.UnderlyingTile.oldType.IsOcean())
                    {
                        // Plain Ocean keeps the Ocean data, and any other type that IsOcean
                        // accepts gets DirtyOcean's data.
                        if(gameplayTile.UnderlyingTile.oldType == Type.Ocean)
                            return _waterMapping[Type.Ocean];
                    
                        return _waterMapping[Type.DirtyOcean];
                    }
                }
            }

            if (_waterMapping.ContainsKey(gameplayTile.type))
            {
                return _waterMapping[gameplayTile.type];
            }

            // Types that are not listed in any element get null.
            return null;
        }
    
        private void OnEnable()
        {
            _waterMapping = new Dictionary<Type, WaterData>();
            foreach (var waterElement in WaterElements)
            {
                // hack to make a copy of floor data
                var newData = new WaterData
                {
                    TextureFloor = waterElement.WaterData.TextureFloor,
                    WaterLayer = waterElement.WaterData.WaterLayer,
                    FloorTint = waterElement.WaterData.FloorTint,
                };
                // All types of one element share the same copied WaterData. Add throws
                // ArgumentException if a type appears in two elements.
                foreach (var type in waterElement.TileTypes)
                {
                    _waterMapping.Add(type, newData);
                }
            }

        }
    }
}
