/*
 * Raises the coral lab from y 0 to its root tile's height when placed. The splash plays at once
 * and the model animation plays when the rise ends. The coral track plays only when not loading a
 * save, and isSequenceComplete stays false until the rise finishes.
 */
using DG.Tweening;
using Framework;
using UnityEngine;
using Utils;
using View.Audio;

namespace View.Buildings.Tier2
{
    public class ViewCoralLabWater : MonoBehaviour, ICallOnPlace
    {
        public Animation anim;
        public ParticleSystem splash;

        [HideInInspector] public bool isSequenceComplete;
        private ViewBuilding _viewBuilding;
        
        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            if (!isLoadingFromSave) MonoSingleton<MusicController>.Instance.PlayCoralTrack();
            
            isSequenceComplete = false;
            
            var tileHeight = _viewBuilding.GetRootTile.height;
            // The tween lasts half the starting drop, in seconds: y 10 over a tile of height 2
            // gives 4 s.
            var dist = (transform.position.y - tileHeight) / 2;
            
            transform.SetY(0);
            transform.DOMoveY(tileHeight, dist).SetEase(Ease.OutQuad).OnComplete( () =>
            {
                anim.Play();
                transform.SetY(_viewBuilding.GetRootTile.height);
                isSequenceComplete = true;
            });
            splash.Play();
        }
        
    }
}
