/*
 * Holds a tutorial arrow object assigned from outside; this class has no behaviour of its own.
 */
using UnityEngine;

namespace View.Buildings.Tier1
{
    public class ViewTurbine : MonoBehaviour
    {
        public GameObject tutorialArrows;
    }
}
