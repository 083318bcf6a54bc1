/*
 * Each frame after other updates, moves this object to the point where a ray from the main camera
 * through the cursor or screen centre meets the y = 0 plane; this is skipped during cutscenes and
 * on frames where the ray misses the plane.
 */
using Controller;
using Lib.InteractionModes;
using UnityEngine;
using Utils;
using View.Handlers;
using Framework;

namespace View.Audio
{
    public class AudioListenerFollowMouse : MonoBehaviour
    {
        private void LateUpdate()
        {
            if (GameController.Instance.CurrentInteractionMode is CutsceneInteractionMode)
            {
                return;
            }
            var ray = Camera.main.ScreenPointToRay(ControlsHandler.Instance.GetMousePositionOrScreenCenter());
            if (ray.IntersectsPlane(new Plane(Vector3.up, Vector3.zero), out var point))
            {
                transform.position = point;
            }
        }
    }
}
