/*
 * Holds the result of one capture: the animals, their herds, building types, the center and most
 * common tiles, the active mission, and the texture the shot was drawn into. Detector does not set
 * StampDetails, SecondaryMinorityGameplayTile or Name.
 */
using System.Collections.Generic;
using Model;
using Photography.Stamps;
using UnityEngine;
using View.Animals;
using View.Tiles.Gameplay;

namespace Photography
{
    [System.Serializable]
    public class CapturedImageData
    {
        public List<Animal> Animals { get; set; }
        public List<Model.Type> Buildings { get; set; }
        public GameplayTile CenterFocusGameplayTile { get; set; }
        public List<Herd> Herds { get; set; }
        public RenderTexture RenderTex { get; set; }
        public List<StampCondition> StampDetails { get; set; }
        public Mission MissionKey { get; set; }
        public GameplayTile PrimaryMajorityGameplayTile { get; set; }
        public GameplayTile SecondaryMinorityGameplayTile { get; set; }
        public string Name;
    }
}
