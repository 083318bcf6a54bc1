/*
 * Singleton asset holding the preview tile textures and the click prefab used by
 * PlacementInstruction.
 */
using Framework;
using UnityEngine;

namespace Data.TutorialVideoRecoding
{
    public class RecordingStaticResources : ScriptableObjectSingleton<RecordingStaticResources>
    {
        public Texture tileImageBlack;
        public Texture tileImageRed;
        public MouseClickUI clickPrefab;
    }
}
