/*
 * Fills the seedbank model's shader _Fill property from Tier 3 seedbank progress. Start sets the
 * value at once through RefreshSeedStoreValue. Update then eases it toward the same target each
 * frame, unless canUpdate is off or the seedbank satellite panel is showing.
 */
using Controller;
using Model.State;
using UnityEngine;
using Utils;
using View.UiHelpers.SeedbankSatellitePanel;

namespace View.Buildings.Tier3
{
    public class ViewSeedStore : MonoBehaviour
    {
        [SerializeField]
        private float minFillValue;
        [SerializeField]
        private float maxFillValue = 1f;
        
        public bool canUpdate = true;
        private Material _seedBankFill;
        private static readonly int Fill = Shader.PropertyToID("_Fill");

        void Start()
        {
            var rend = GetComponent<MeshRenderer>();
            _seedBankFill = rend.material;
            RefreshSeedStoreValue();
        }

        void Update()
        {
            if (!canUpdate)
            {
                return;
            }

            if (SeedbankSatelliteUplink.Instance && !SeedbankSatelliteUplink.Instance.IsHidden)
            {
                return;
            }
            
            var viewCityTile2Progress = GameController.Instance.GameState.progressionState.GetProgressForTier3City(ProgressionState.Tier3ProgressionType.Seedbank);
            var newValue = Mathf.Lerp(minFillValue, maxFillValue, viewCityTile2Progress);
            // Progress maps from minFillValue to maxFillValue, except that full progress forces 1
            // regardless of maxFillValue.
            if (viewCityTile2Progress >= 1f)
            {
                newValue = 1f;
            }

            var currentValue = _seedBankFill.GetFloat(Fill);
            // Closes a deltaTime fraction of the remaining gap each frame: at 0.2 heading for 0.6
            // with a 0.02 s frame, the value becomes 0.208.
            currentValue += (newValue - currentValue) * Time.deltaTime;
            
            _seedBankFill.SetFloat(Fill, currentValue);
        }

        /// <summary>
        /// Snaps without easing; it uses the material cached in Start, so Start must have run
        /// first.
        /// </summary>
        public void RefreshSeedStoreValue()
        {
            var viewCityTile2Progress = GameController.Instance.GameState.progressionState.GetProgressForTier3City(ProgressionState.Tier3ProgressionType.Seedbank);
            if (viewCityTile2Progress >= 1f)
            {
                _seedBankFill.SetFloat(Fill, 1f);
            }
            else
            {
                _seedBankFill.SetFloat(Fill, Mathf.Lerp(minFillValue, maxFillValue, viewCityTile2Progress));
            }
        }
    }
}
