/*
 * Maps each tile type to the ground material it is drawn with. OnEnable builds the lookup once
 * from the serialized pairs, replacing the water and wetland materials with per-instance copies so
 * every type using them shares one copy, which the SharedWaterMaterialInstance and
 * SharedWetlandMaterialInstance properties expose. Both lookup methods read the dictionary
 * directly, so they need OnEnable to have run and throw for a type with no entry.
 */
using System;
using System.Collections.Generic;
using Framework;
using UnityEngine;

namespace Data
{
    [CreateAssetMenu(fileName = "New Materials Holder", menuName = "Terra Nil/New Materials Holder")]
    public class MaterialsHolder : ScriptableObjectSingleton<MaterialsHolder>
    {
        [Serializable]
        struct TypeGroundMaterial
        {
            public Model.Type type;
            public Material material;
        }
        
        [OneLine.OneLine]
        [SerializeField] TypeGroundMaterial[] typeGroundMaterials;

        public Material sharedGroundMat;
        public Material waterMat;
        public Material wetlandMat;
        
        /// <summary>
        /// Null until OnEnable fills it; the null check means later OnEnable calls keep the same
        /// copies and table.
        /// </summary>
        Dictionary<Model.Type, Material> _typeGroundMaterialLookup;

        Material _newWaterMaterial;
        Material _newWetlandMaterial;
        
        public Material SharedWaterMaterialInstance => _newWaterMaterial;
        public Material SharedWetlandMaterialInstance => _newWetlandMaterial;

        void OnEnable()
        {
            if (_typeGroundMaterialLookup == null)
            {
                _typeGroundMaterialLookup = new Dictionary<Model.Type, Material>();

                _newWaterMaterial = new Material(waterMat)
                {
                    name = "New water material - made by Alex"
                };
                _newWetlandMaterial = new Material(wetlandMat)
                {
                    name = "New wetland material - made by Alex"
                };

                foreach (var tm in typeGroundMaterials)
                {
                    // Entries that use the original water or wetland asset are pointed at the
                    // copy, so changes to the copy reach every such type.
                    if (tm.material == waterMat) _typeGroundMaterialLookup[tm.type] = _newWaterMaterial;
                    else if (tm.material == wetlandMat) _typeGroundMaterialLookup[tm.type] = _newWetlandMaterial;
                    else _typeGroundMaterialLookup[tm.type] = tm.material;
                }
            }
        }

        /// <summary>
        ///     For Shared Material 
        /// </summary>
        public bool DoTypesShareMaterial(Model.Type a, Model.Type b)
        {
            // True when both types resolve to the same material object; all water types compare
            // equal because they share one copy.
            return _typeGroundMaterialLookup[a] == _typeGroundMaterialLookup[b];
        }

        public Material GetGroundMaterialForType(Model.Type type)
        {
            return _typeGroundMaterialLookup[type];
        }
    }
}
