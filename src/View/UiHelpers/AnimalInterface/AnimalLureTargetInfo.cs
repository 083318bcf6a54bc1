/*
 * Keeps a marker over the tile an AnimalLure is currently targeting and a screen-space portrait of
 * the selected animal at the far end of this object's line renderer. Init stores the lure and
 * creates the portrait on the UI canvas. Update then moves both each frame or hides them when the
 * target is invalid. DestroyInfo removes the portrait and this object together.
 */
using Controller;
using Framework;
using Lib.Powers;
using Model;
using UnityEngine;
using Utils;
using View.Handlers;
using View.UiHelpers;

namespace View.UiHelpers.AnimalInterface
{
    public class AnimalLureTargetInfo : MonoBehaviour
    {
        [SerializeField] private LineRenderer lineRenderer;
        [SerializeField] private SpriteRenderer dot;
        
        [SerializeField] private AnimalPortraitIcon portraitIconPrefab;
        
        private AnimalLure _animalLure;
        
        
        private AnimalPortraitIcon _portraitIcon;
        
        public void Init(AnimalLure animalLure)
        {
            _animalLure = animalLure;

            _portraitIcon = Instantiate(portraitIconPrefab, MonoSingleton<UIHandler>.Instance.uiCanvas.transform);
            // As the first sibling, the portrait draws beneath the canvas's other UI elements.
            _portraitIcon.transform.SetAsFirstSibling();
        }

        private void Update()
        {
            // Update position to match target
            if (_animalLure && _animalLure.IsTargetValid && _animalLure.HitTile)
            {
                // The small 0.1 lift keeps the marker just above the tile surface.
                transform.position = _animalLure.HitTile.GetSurfacePosition().PlusY(0.1f);

                if (_portraitIcon)
                {
                    _portraitIcon.gameObject.SetActive(true);
                    var type = MonoSingleton<AnimalGoalPopup>.Instance.SelectedAnimalType;
                    // The last line point is added to the renderer's position as a local offset,
                    // and the sum is projected to screen space. Init runs every frame, so the
                    // portrait follows any change of the popup's selected animal.
                    _portraitIcon.transform.position = Camera.main.WorldToScreenPoint(lineRenderer.transform.position + 
                                                                                      lineRenderer.GetPosition(lineRenderer.positionCount - 1));
                    _portraitIcon.Init(type);
                }
            }
            else
            {
                // The marker is moved far aside instead of being deactivated, because Update only
                // runs while the object is active.
                transform.position = new Vector3(-100, -100);
                
                if (_portraitIcon)
                {
                    _portraitIcon.gameObject.SetActive(false);
                }
            }
        }

        public void DestroyInfo()
        {
            if (_portraitIcon)
            {
                // The portrait is parented to the UI canvas, not this object, so it needs its own
                // destroy call.
                _portraitIcon.gameObject.gameObject.SmartDestroy();
                _portraitIcon = null;
            }
            
            gameObject.SmartDestroy();
        }
    }
}
