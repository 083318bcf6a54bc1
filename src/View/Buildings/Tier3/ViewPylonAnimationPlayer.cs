/*
 * On placement, plays the pylon's idle clip, has the underlying climate building recalculate its
 * impact, then sets a dial angle and a coloured ping from a display value. The value is scaled,
 * clamped to [-1, 1] and mapped onto the dial's angle range, and its sign picks one colour of the
 * ColorHandler pair for this pylon's kind.
 */
using Utils;
using View.Handlers;

namespace View.Buildings.Tier3
{
    using Model.Buildings.Interfaces;
    using UnityEngine;
    
    
    public class ViewPylonAnimationPlayer : MonoBehaviour, ICallOnPlace
    {
        private enum PylonType
        {
            Humidity,
            Temperature
        }
        [SerializeField]
        private Animation animation;
        [SerializeField]
        private ParticleSystem ping;
        [SerializeField]
        private Transform dial;
        [SerializeField]
        private PylonType pylonType;

        /// <summary>
        /// Multiplier applied before clamping, so any value with a magnitude of 0.2 or more pins
        /// the dial at one end.
        /// </summary>
        private const float scaling = 5f;

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            animation.Play("Idle");
            ((IClimateBuilding)GetComponent<ViewBuilding>().UnderlyingBuilding).CalcClimateImpact();
            
            var displayValue = 1f;
            
            displayValue = Mathf.Clamp(displayValue * scaling, -1, 1);
            
            // Maps [-1, 1] onto [0, 1] for the lerp: -1 gives -55 degrees, 0 gives 0 and 1 gives
            // 55.
            var rotZ = Mathf.Lerp(-55f, 55f, displayValue * 0.5f + 0.5f);
            dial.localRotation = Quaternion.Euler(0f, 0f, rotZ);

            var pingColor = Color.white;
            if (pylonType == PylonType.Humidity)
            {
                // Zero counts as positive and takes First.
                pingColor = displayValue >= 0 ? MonoSingleton<ColorHandler>.Instance.humidityColors.First : MonoSingleton<ColorHandler>.Instance.humidityColors.Second;
            }
            else
            {
                pingColor = displayValue >= 0 ? MonoSingleton<ColorHandler>.Instance.temperatureColors.First : MonoSingleton<ColorHandler>.Instance.temperatureColors.Second;
            }
            // GetComponentsInChildren also returns the component on the same object, so ping
            // itself is tinted along with its child systems.
            var pingParts = ping.GetComponentsInChildren<ParticleSystem>();
            foreach (var particleSystem in pingParts)
            {
                var main = particleSystem.main;
                main.startColor = new ParticleSystem.MinMaxGradient(pingColor);
            }

            ping.Play();
        }
    }
}
