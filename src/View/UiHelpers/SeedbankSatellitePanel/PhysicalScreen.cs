/*
 * Simulates a monitor powering on: a screen Image sits under an offscreen CanvasGroup that acts as
 * a blank cover. TurnOff shows the cover and lets it block input. TurnOn, only while the screen is
 * off, bounces the screen open from a flat line and fades the cover away. With deparentOffscreen
 * set, the cover becomes the screen's next sibling and follows the screen's position every frame.
 */
using DG.Tweening;
using Framework;
using SoundManager;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace View.UiHelpers.SeedbankSatellitePanel
{
    public class PhysicalScreen : MonoBehaviour
    {
        [SerializeField] private Image screen;
        [SerializeField] private CanvasGroup offscreen;
        [SerializeField] private bool deparentOffscreen;
        
        private void Awake()
        {
            if (deparentOffscreen)
            {
                offscreen.transform.SetParent(screen.transform.parent);
                // The index plus one places the cover right after the screen, so it draws on top
                // of it.
                offscreen.transform.SetSiblingIndex(screen.transform.GetSiblingIndex()+1);
            }
        }

        private void Start()
        {
            if (deparentOffscreen)
            {
                offscreen.transform.position = screen.transform.position;
            }
            // Every screen starts covered, so TurnOn always has an off state to animate from.
            TurnOff();
        }

        private void Update()
        {
            if (deparentOffscreen
                && !MonoBehaviourMethodExtensions.MonoUtils.IsNull(offscreen, "offscreen", "PhysicalScreen"))
            {
                offscreen.transform.position = screen.transform.position;

            }
        }

        public void TurnOn(bool big, float delay = 0f)
        {
            // blocksRaycasts serves as the off flag. Calling TurnOn on a screen that is already on
            // does nothing.
            if (offscreen.blocksRaycasts)
            {
                // The Y scale is squashed to 0.001 rather than 0, so the screen opens from a thin
                // line.
                screen.transform.SetScaleY(.001f);
                
                screen.transform.DOScaleY(1f ,.25f).SetEase(Ease.OutBounce).SetDelay(delay);
                offscreen.alpha = 1;
                // OnStart fires after the delay, so the sound matches the visible start. The big
                // flag picks which turn-on sound plays.
                offscreen.DOFade(0, .25f).SetEase(Ease.OutQuad).SetDelay(delay).OnStart(() =>
                {
                    if (big)
                    {
                        ScriptableObjectSingleton<Data.AudioHolder>.Instance.screenTurnOn.Play();
                    }
                    else
                    {
                        ScriptableObjectSingleton<Data.AudioHolder>.Instance.screenTurnOnSmall.Play();
                    }
                }).OnComplete(() =>
                {
                    offscreen.alpha = 0;
                    offscreen.interactable = false;
                    // Input is unblocked only once the fade has finished, which also marks the
                    // screen as on for the next TurnOn.
                    offscreen.blocksRaycasts = false;
                });
            }
            
        }

        public void TurnOff()
        {
            offscreen.alpha = 1;
            offscreen.interactable = true;
            offscreen.blocksRaycasts = true;
        }
    }
}
