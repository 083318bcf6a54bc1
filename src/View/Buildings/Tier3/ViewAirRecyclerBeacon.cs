/*
 * Holds the object a fixed height above its building's centre, bobbing by 0.06 on a sine wave with
 * a period of about 3.14 s.
 */
using Framework;
using UnityEngine;

namespace View.Buildings.Tier3
{
    public class ViewAirRecyclerBeacon : MonoBehaviour
    {
        [SerializeField] private float heightAboveGround = 3f;
        private ViewBuilding _viewBuilding;
        private float _bobTimer;

        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
            _bobTimer = 0f;
        }

        // Update is called once per frame
        void Update()
        {
            _bobTimer += Time.deltaTime;
            transform.position = _viewBuilding.GetCentre()
                .PlusY(heightAboveGround + Mathf.Sin(_bobTimer * 2f) * 0.06f);
        }
    }
}
