/*
 * Pans a map RectTransform in a fixed direction while the PhysicalButton on this object is held,
 * speeding up the longer it is held. Update accumulates hold time, or resets it on release.
 * MoveMap steps the map by delta times the current speed, clamps it inside the mask and plays the
 * pan sound. GetPanSpeed converts hold time into speed.
 */
using Framework;
using SoundManager;
using UnityEngine;

namespace View.UiHelpers.SeedbankSatellitePanel
{
    public class DirectionalButton : MonoBehaviour
    {
        public RectTransform map;
        public RectTransform spriteMask;
        public Vector2 delta;
        public float panMinSpeed = 50f;
        public float panMaxSpeed = 500f;
        public float accelerationTime = 3f;
        
        private float _holdTimer;
        private PhysicalButton _physicalButton;

        private void Awake()
        {
            _physicalButton = GetComponent<PhysicalButton>();
        }

        private void Update()
        {
            if (_physicalButton.ButtonPressed)
            {
                _holdTimer += Time.deltaTime;
                MoveMap();
            }
            else
            {
                _holdTimer = 0f;
            }
        }

        private void MoveMap()
        {
            var localPosition = map.localPosition;
            // delta is scaled by speed and frame time, so its length also multiplies the pan
            // speed.
            Vector3 position = localPosition + delta.ToVector3() * (GetPanSpeed() * Time.deltaTime);
            
            // The allowed offset is half the difference between map and mask widths, rounded. The
            // y range uses the same value narrowed by 200 on each side. For example, a 2000-wide
            // map with an 800-wide mask gives ±600 in x and ±400 in y.
            int maxOffset = Mathf.RoundToInt(map.GetLocalWidth() / 2f - spriteMask.GetLocalWidth() / 2f);
            if (position.x < -maxOffset)
            {
                position.x = -maxOffset;
            }

            if (position.y < -maxOffset + 200)
            {
                position.y = -maxOffset + 200;
            }
            if (position.x > maxOffset)
            {
                position.x = maxOffset;
            }

            if (position.y > maxOffset - 200)
            {
                position.y = maxOffset - 200;
            }
            
            map.localPosition = position;
            
            Data.AudioHolder.Instance.seedbankPan.Play();
        }

        private float GetPanSpeed()
        {
            // Speed stays at panMinSpeed for the first second, then lerps to panMaxSpeed over
            // accelerationTime. With the defaults, 2.5 s of holding gives 50 + 450 × 0.5 = 275,
            // and Mathf.Lerp holds it at 500 after 4 s.
            if (_holdTimer < 1f)
            {
                return panMinSpeed;
            }
            return Mathf.Lerp(panMinSpeed, panMaxSpeed, (_holdTimer - 1f) / accelerationTime);
        }
    }
}
