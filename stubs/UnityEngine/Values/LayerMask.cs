// Stand-in for UnityEngine.LayerMask: a 32-bit layer mask, with layer names from a fixed table built from the game's Layer.cs.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        public int value;

        // Layer slots: the engine's built-in ones plus the project's layers named in src/Layer.cs.
        private static readonly string[] Names = BuildNames();

        /// <summary>
        /// Names come only from this fixed table, not from the project's tag and layer settings as
        /// in Unity. A layer added or renamed there is unknown here: NameToLayer gives -1 for it
        /// and GetMask leaves it out.
        /// </summary>
        private static string[] BuildNames()
        {
            var n = new string[32];
            n[0] = "Default";
            n[1] = "TransparentFX";
            n[2] = "Ignore Raycast";
            n[4] = "Water";
            n[5] = "UI";
            n[8] = "PostProcess";
            n[9] = "Highlight";
            n[10] = "Reflection";
            n[11] = "Gameplay";
            n[12] = "Landscape";
            n[14] = "WaterDetection";
            n[15] = "LandDetection";
            n[16] = "Indicators";
            n[17] = "Skyscraper";
            n[18] = "ActivatableBuilidng";
            n[19] = "Animal";
            n[20] = "Draggable";
            n[21] = "Maintainer";
            return n;
        }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Names[layer] ?? "" : "";

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++)
                if (Names[i] != null && Names[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
