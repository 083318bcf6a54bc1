/*
 * Creates MeshCombiner instances for each MeshCombinerType. Each combiner gets one of two rect
 * grids built once from the map size, plus the material that the lookup returns for that type.
 * Types ending in 5X5 share the finer grid and types ending in WholeMap share the single-rect
 * grid, so combiners of one kind hold the same RectGroup instance. Most whole-map types also
 * request 32-bit indices because one rect spans the whole map. Each call returns a new combiner,
 * so callers own and keep what they get.
 */
using System;
using Controller;
using Controller.Map;
using Data;
using UnityEngine;
using Utils;

namespace Lib.View
{
    public class MeshCombinerFactory
    {
        /// <summary>
        /// Grid whose rect size is a fifth of the field width.
        /// </summary>
        private RectGroup _offsetGrid5X5RectGroup;
        /// <summary>
        /// Grid with a single rect spanning the whole field.
        /// </summary>
        private RectGroup _offsetGridWholeMapRectGroup;
        private MeshCombinerMaterialLookup _lookup;
        private Transform _combinerParent;

        public MeshCombinerFactory(MeshCombinerMaterialLookup meshCombinerMaterialLookup, Transform combinerParent)
        {
            _lookup = meshCombinerMaterialLookup;
            _combinerParent = combinerParent;

            // Reads MapState from the MapController singleton, so the factory can only be built
            // after the map exists. The field is one tile larger than the map size on each side.
            int mapRectFieldWidth = MonoSingleton<MapController>.Instance.MapState.size + 1;
            int mapRectFieldHeight = MonoSingleton<MapController>.Instance.MapState.size + 1;
            // For example, map size 99 gives a field of 100, rects of 20 and a 5 by 5 grid. Map
            // size 100 gives a field of 101, rects of 20 (101/5 rounded down) and 5 per axis
            // covering 0–99, because RectGroup drops the remainder.
            _offsetGrid5X5RectGroup = new RectGroup(mapRectFieldWidth, mapRectFieldHeight,
                mapRectFieldWidth / 5);
            // maxRectSize equals the width, so RectGroup yields exactly one rect covering the
            // field.
            _offsetGridWholeMapRectGroup = new RectGroup(mapRectFieldWidth, mapRectFieldHeight, mapRectFieldWidth);
        }

        /// <summary>
        /// Each case pairs the type's grid with the lookup's material for that same type.
        /// </summary>
        public MeshCombiner GetMeshCombinerForType(MeshCombinerType meshCombinerType)
        {
            switch (meshCombinerType)
            {
                // None of the 5X5 combiners pass useUInt32, so they keep the default 16-bit
                // indices, which suits their smaller rects.
                case MeshCombinerType.LayeredGround5X5:
                    return new MeshCombiner(_offsetGrid5X5RectGroup, 
                        _lookup.GetMaterialFor(MeshCombinerType.LayeredGround5X5), 
                        _combinerParent);
                case MeshCombinerType.LayeredWater5X5:
                    return new MeshCombiner(_offsetGrid5X5RectGroup, 
                        _lookup.GetMaterialFor(MeshCombinerType.LayeredWater5X5), 
                        _combinerParent);
                        case MeshCombinerType.LayeredWaterFloor5X5:
                    return new MeshCombiner(_offsetGrid5X5RectGroup, 
                        _lookup.GetMaterialFor(MeshCombinerType.LayeredWaterFloor5X5), 
                        _combinerParent);
                case MeshCombinerType.LayeredConcrete5X5:
                    return new MeshCombiner(_offsetGrid5X5RectGroup, 
                        _lookup.GetMaterialFor(MeshCombinerType.LayeredConcrete5X5), 
                        _combinerParent);
                case MeshCombinerType.LayeredConcreteMoss5X5:
                    return new MeshCombiner(_offsetGrid5X5RectGroup, 
                        _lookup.GetMaterialFor(MeshCombinerType.LayeredConcreteMoss5X5), 
                        _combinerParent);
                case MeshCombinerType.LayeredCornice5X5:
                    return new MeshCombiner(_offsetGrid5X5RectGroup, 
                        _lookup.GetMaterialFor(MeshCombinerType.LayeredCornice5X5), 
                        _combinerParent);
                case MeshCombinerType.Rubble5X5:
                    return new MeshCombiner(_offsetGrid5X5RectGroup, 
                        _lookup.GetMaterialFor(MeshCombinerType.Rubble5X5), 
                        _combinerParent);
                        
                // Among the WholeMap types, LavaWholeMap and LayeredWaterWholeMap are the only
                // ones that keep 16-bit indices. The other whole-map types pass true.
                case MeshCombinerType.CliffFaceWholeMap:
                    return new MeshCombiner(_offsetGridWholeMapRectGroup, 
                        _lookup.GetMaterialFor(MeshCombinerType.CliffFaceWholeMap), 
                        _combinerParent, true);
                case MeshCombinerType.LayeredWaterFloorWholeMap:
                    return new MeshCombiner(_offsetGridWholeMapRectGroup, 
                        _lookup.GetMaterialFor(MeshCombinerType.LayeredWaterFloorWholeMap), 
                        _combinerParent, true);
                case MeshCombinerType.LayeredConcreteWholeMap:
                    return new MeshCombiner(_offsetGridWholeMapRectGroup, 
                        _lookup.GetMaterialFor(MeshCombinerType.LayeredConcreteWholeMap), 
                        _combinerParent, true);
                case MeshCombinerType.LayeredConcreteMossWholeMap:
                    return new MeshCombiner(_offsetGridWholeMapRectGroup, 
                        _lookup.GetMaterialFor(MeshCombinerType.LayeredConcreteMossWholeMap), 
                        _combinerParent, true);   
                case MeshCombinerType.LayeredCorniceWholeMap:
                    return new MeshCombiner(_offsetGridWholeMapRectGroup, 
                        _lookup.GetMaterialFor(MeshCombinerType.LayeredCorniceWholeMap), 
                        _combinerParent, true);
                case MeshCombinerType.LavaWholeMap:
                    return new MeshCombiner(_offsetGridWholeMapRectGroup, 
                        _lookup.GetMaterialFor(MeshCombinerType.LavaWholeMap), 
                        _combinerParent);
                case MeshCombinerType.LayeredWaterWholeMap:
                    return new MeshCombiner(_offsetGridWholeMapRectGroup, 
                        _lookup.GetMaterialFor(MeshCombinerType.LayeredWaterWholeMap), 
                        _combinerParent);
                case MeshCombinerType.RubbleWholeMap:
                    return new MeshCombiner(_offsetGridWholeMapRectGroup, 
                        _lookup.GetMaterialFor(MeshCombinerType.RubbleWholeMap),
                        _combinerParent, true);
                case MeshCombinerType.CityEdgesWholeMap:
                    return new MeshCombiner(_offsetGridWholeMapRectGroup,
                        _lookup.GetMaterialFor(MeshCombinerType.CityEdgesWholeMap),
                        _combinerParent, true);
            }
            // Reached only for a value without a case, which fails loudly instead of returning
            // null.
            throw new ArgumentOutOfRangeException(nameof(meshCombinerType));
        }
    }
}
