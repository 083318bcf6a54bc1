/*
 * Forwards FireProjectile and ChargeLaser calls from this object to the assigned ViewExcavator.
 */
using UnityEngine;

namespace View.Effects
{
    public class ExcavatorEffectTrigger : MonoBehaviour
    {
        public ViewExcavator Excavator;
        
        public void FireProjectile()
        {
            Excavator.FireProjectile();
        }
        
        public void ChargeLaser()
        {
            Excavator.ChargeLaser();
        }
    }
}
