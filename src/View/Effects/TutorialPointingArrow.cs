/*
 * Component whose Start is empty, so it adds no runtime behaviour.
 */
#region

using UnityEngine;

#endregion

namespace View.Effects {
    public class TutorialPointingArrow : MonoBehaviour {
        private void Start() {
        }
    }
}
