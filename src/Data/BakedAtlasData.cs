/*
 * Stores a baked texture for a region together with an integer per `Model.Type`. Because a
 * Dictionary is not serialized by Unity, SaveIndexMap flattens the map into `indexMap` pairs and
 * LoadIndexMap rebuilds it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Data {
public class BakedAtlasData : ScriptableObject {
    public Model.Region region;
    public Texture2D texture2D;
    public float padding;
    public Model.Type[] supportedTypes;
    public int texPerRow;
    public TypeIntPair[] indexMap;

    [System.Serializable]
    public struct TypeIntPair {
        public Model.Type type;
        public int i;
    }
    
    public void SaveIndexMap(Dictionary<Model.Type, int> dict) {
        var list = new List<TypeIntPair>();
        foreach (var kvp in dict)
            list.Add(new TypeIntPair() { type = kvp.Key, i = kvp.Value });
        indexMap = list.ToArray();
    }
    public Dictionary<Model.Type, int> LoadIndexMap() {
        var dict = new Dictionary<Model.Type, int>();
        // `Dictionary.Add` throws if `indexMap` repeats a type. A map written by SaveIndexMap
        // never does, because it comes from a dictionary.
        foreach (var pair in indexMap)
            dict.Add(pair.type, pair.i);
        return dict;
    }
}
}
