/*
 * On each placement, counts the Heliocage buildings in the map state. A count of 1 starts the
 * sunflowers track and a count of 3 plays its ending; other counts play nothing. Any exception
 * from the count or the music calls is logged as an error and not rethrown, so placement carries
 * on.
 */
using System;
using System.Linq;
using Controller.Map;
using UnityEngine;
using Utils;
using View.Audio;

namespace View.Buildings.Tier2
{
    public class ViewHeliocage : MonoBehaviour, ICallOnPlace
    {
        private ViewBuilding _viewBuilding;

        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            try
            {
                int heliocageCount = MonoSingleton<MapController>.Instance.MapState.Buildings
                    .Count(building => building.Type == Model.Type.Heliocage);

                if (heliocageCount == 1)
                {
                    MonoSingleton<MusicController>.Instance.PlaySunflowersTrackStart();
                }
                else if (heliocageCount == 3)
                {
                    MonoSingleton<MusicController>.Instance.PlaySunflowersTrackEnd();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }
}
