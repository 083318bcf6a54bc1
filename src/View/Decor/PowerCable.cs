/*
 * Draws a sagging cable between the powerCablePoint of two buildings with a LineRenderer and sways
 * its own transform about Z. DrawPoints stores both ends and calls RefreshPoints, which can be
 * called again to redraw; Update advances the sway every frame.
 */
using Framework;
using UnityEngine;
using View.Buildings;

namespace View.Decor {
    public class PowerCable : MonoBehaviour {
        public ViewBuilding startBuilding;
        public ViewBuilding endBuilding;
        
        [SerializeField]
        private LineRenderer lineRenderer;
        [SerializeField]
        private int segmentCount;

        private float _timeSinceSpawned;

        private void Awake() {
            _timeSinceSpawned = 0;
        }

        public void DrawPoints(ViewBuilding start, ViewBuilding end) {
            startBuilding = start;
            endBuilding = end;
            
            RefreshPoints();
        }

        public void RefreshPoints() {
            if (lineRenderer == null) {
                Destroy(gameObject);
                return;
            }
            
            if (startBuilding == null || endBuilding == null) {
                lineRenderer.positionCount = 0;
                return;
            }

            Vector3 startPos = startBuilding.powerCablePoint.position;
            Vector3 endPos = endBuilding.powerCablePoint.position;
            lineRenderer.useWorldSpace = true;

            
            float distance = Vector3.Distance(startPos, endPos);
            // The third argument is the straight distance plus 0.5, and the renderer's point count
            // follows the length of the returned array.
            Vector3[] points = MathUtils.CalculateCatenaryPoints(startPos, endPos, distance + 0.5f, segmentCount);
            lineRenderer.positionCount = points.Length;
            lineRenderer.SetPositions(points);
        }

        void Update() {
            Animate();
        }

        void Animate() {
            _timeSinceSpawned += Time.deltaTime;
            Vector3 angles = transform.rotation.eulerAngles;
            // Z rotation swings between -3 and 3 degrees, one full cycle every π seconds (about
            // 3.14), while X and Y keep their current values.
            angles.z = Mathf.Sin(_timeSinceSpawned * 2)*3;
            transform.rotation = Quaternion.Euler(angles);

        }
    }
}
