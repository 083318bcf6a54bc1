/*
 * Clears the completion juice's shake in both OnShow and OnHide, so the goal panel neither appears
 * nor disappears with shake still applied.
 */
using Utils.UiAnimation.Interfaces;

namespace View.UiHelpers.Panels
{
    public class GoalPanelFixShakeOnShow: UnityEngine.MonoBehaviour, IOnShow, IOnHide
    {
        [UnityEngine.SerializeField]
        private TierCompletionJuice completionJuice;

        public void OnShow()
        {
            completionJuice.ClearShake();
        }

        public void OnHide(bool immediate)
        {
            completionJuice.ClearShake();
        }
    }
}
