/*
 * Drives a panel where the player types two coordinates as a map seed. The chosen value is kept in
 * a static field, so other code can read it through Seed and HasCustomSeed without a reference to
 * the panel. Show fills the placeholders with flavour text for the selected mission's region,
 * RandomizeSeed fills the fields with random coordinates, ClampInputs limits what was typed, and
 * Confirm parses the fields and either hides the panel or shows the error text.
 */
using System;
using System.Globalization;
using Lib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;

namespace WorldMap
{
    public class CustomSeedInput : MonoBehaviour
    {
        [SerializeField]
        private Image inputBlocker;
        [SerializeField]
        private UiTweener uiTweener;
        [SerializeField]
        private TMP_InputField xInput;
        [SerializeField]
        private TMP_InputField yInput;
        [SerializeField]
        private GameObject xPlaceholder;
        [SerializeField]
        private GameObject yPlaceholder;
        [SerializeField]
        private GameObject errorText;

        private Vector2 _coords;

        private static Vector2 _seed = Vector2.zero;

        public static Vector2 Seed => _seed;

        /// <summary>
        /// A seed of exactly (0, 0) counts as no custom seed.
        /// </summary>
        public static bool HasCustomSeed => _seed != Vector2.zero;

        private void Awake()
        {
            xInput.text = yInput.text = "";

            errorText.SetActive(false);

            // Awake clears the static seed, so a seed from an earlier instance of this panel does
            // not carry over.
            _seed = Vector2.zero;
        }

        public void Show()
        {
            inputBlocker.gameObject.SetActive(true);
            uiTweener.Show();

            Tuple<string, string> flavourDegrees = SeedCoordinateGenerator.GetFlavourDegreesForRegion(MonoSingleton<WorldMapSelectionHandler>.Instance.SelectedMission.MissionData.Region);

            var xDegreesPlaceholder = xPlaceholder.GetComponent<TextMeshProUGUI>();
            xDegreesPlaceholder.text = flavourDegrees.Item1;

            var yDegreesPlaceholder = yPlaceholder.GetComponent<TextMeshProUGUI>();
            yDegreesPlaceholder.text = flavourDegrees.Item2;

            xInput.placeholder = xDegreesPlaceholder;
            yInput.placeholder = yDegreesPlaceholder;

            errorText.SetActive(false);
        }

        public void Hide()
        {
            inputBlocker.gameObject.SetActive(false);
            uiTweener.Hide();
        }

        public void RandomizeSeed()
        {
            _coords = SeedCoordinateGenerator.GetRandomCoords();

            xInput.text = _coords.x.ToString(CultureInfo.InvariantCulture);
            yInput.text = _coords.y.ToString(CultureInfo.InvariantCulture);
        }

        private Vector2 GetSeed(out bool success)
        {
            // Empty fields give random coordinates and report failure.
            if (Framework.StringExtensions.IsNullOrEmpty(xInput.text) || Framework.StringExtensions.IsNullOrEmpty(yInput.text))
            {
                success = false;
                return SeedCoordinateGenerator.GetRandomCoords();
            }

            // Both fields are parsed with the invariant culture, so "." is the decimal separator
            // whatever the system locale is.
            if (float.TryParse(xInput.text, NumberStyles.Float, CultureInfo.InvariantCulture, out float x) && float.TryParse(yInput.text, NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
            {
                _coords = new Vector2(x, y);
                success = true;
                return _coords;
            }

            Debug.LogError("Failed to parse input seed. Using random seed instead.");

            success = false;
            return SeedCoordinateGenerator.GetRandomCoords();
        }

        public void Confirm()
        {
            // Even when parsing fails, _seed still receives the random fallback from GetSeed; only
            // the panel stays open and the error text shows.
            _seed = GetSeed(out bool success);

            if (success)
            {
                Debug.Log(string.Format("Set seed to {0}", _seed).Bold());
                Hide();
            }
            else
            {
                errorText.SetActive(true);
            }
        }

        public void ClampInputs()
        {
            if (float.TryParse(xInput.text, NumberStyles.Float, CultureInfo.InvariantCulture, out float lat))
            {
                // Latitude is clamped to 0 to 90 and rounded to three decimals. For example, 91.5
                // becomes 90, and 45.12345 becomes 45.123.
                lat = Mathf.Clamp(lat, 0f, 90f);
                lat = Mathf.Round(lat * 1000f) / 1000f;
                xInput.text = lat.ToString(CultureInfo.InvariantCulture);
            }

            // Text that does not parse is left unchanged, so Confirm can still report it.
            if (float.TryParse(yInput.text, NumberStyles.Float, CultureInfo.InvariantCulture, out float lon))
            {
                // Longitude is clamped to 0 to 180 with the same three-decimal rounding.
                lon = Mathf.Clamp(lon, 0f, 180f);
                lon = Mathf.Round(lon * 1000f) / 1000f;
                yInput.text = lon.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
