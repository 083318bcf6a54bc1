/*
 * Finds the gameplay tile under a highlight piece and switches the piece's collider on or off.
 * GetGameplayTileBelowHighlight casts a 0.1-unit ray straight down against the "Gameplay" layer.
 * The map controller then looks up the hit's x and z and returns that tile, or null on a miss. The
 * red editor gizmo uses the same origin and length, so it draws the exact probe.
 */
namespace View.Tiles.Landscape
{
    using Controller.Map;
    using Gameplay;
    using UnityEngine;
    using Utils;

    public class HighlightMesh : MonoBehaviour
    {
        [SerializeField] private Collider meshCollider;
        [SerializeField] private Vector3 tileTypeCheckCastOriginPoint;
        private float _castDist = 0.1f;

        public void DisableCollider()
        {
            meshCollider.enabled = false;
        }

        public void EnableCollider()
        {
            meshCollider.enabled = true;
        }

        private void PrintGameplayTileTypeBelow()
        {
            print(GetGameplayTileBelowHighlight());
        }

        private Vector3 GetRaycastOriginPoint()
        {
            // Only the yaw is applied to the offset, so tilt is ignored; e.g. offset (1,0,0) at
            // yaw 90 becomes (0,0,-1) before adding the position.
            return transform.position + Quaternion.AngleAxis(transform.rotation.eulerAngles.y, Vector3.up)
                   * tileTypeCheckCastOriginPoint;
        }

        public GameplayTile GetGameplayTileBelowHighlight()
        {
            // raycast from highlight to 0.1 downwards in the negative y axis, using the Gameplay layer mask
            if (Physics.Raycast(GetRaycastOriginPoint(), Vector3.down, out var hit, _castDist,
                LayerMask.GetMask("Gameplay")))
            {
                var tile = MonoSingleton<MapController>.Instance
                    .GetGameplayTile(hit.point.x, hit.point.z);

                if (tile)
                {
                    return tile;
                }
            }

            return null;
        }

        private void OnDrawGizmosSelected()
        {
            var origin = GetRaycastOriginPoint();

            Gizmos.color = Color.red;
            Gizmos.DrawLine(origin, origin + (Vector3.down * _castDist));
        }
    }
}
