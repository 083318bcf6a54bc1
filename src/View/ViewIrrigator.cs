/*
 * As rotation changes arrive through TrackRotation, keeps only the sprinkler pair at the
 * rotation's index active and switches every other pair off.
 */
using System;
using System.Collections.Generic;
using Framework;
using Model.Buildings.Interfaces;
using OneLine;
using UnityEngine;
using UnityEngine.Serialization;
using View.Buildings;

namespace View
{
    public class ViewIrrigator : MonoBehaviour, ITrackRotation
    {

        [System.Serializable]
        public struct GameObjectPair
        {
            public GameObject first;
            public GameObject second;
        }

        [SerializeField]
        [OneLine]
        private List<GameObjectPair> sprinklers;
        
        private ViewBuilding _viewBuilding;

        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        private void EnableSprinklers(int rotation)
        {
            for (var i = 0; i < sprinklers.Count; i++)
            {
                sprinklers[i].first.SetActive(false);
                sprinklers[i].second.SetActive(false);
            }
            // Every pair is switched off first, so only this pair stays on; the list needs an
            // entry for each rotation value used, and a rotation past its end throws.
            sprinklers[rotation].first.SetActive(true);
            sprinklers[rotation].second.SetActive(true);
        }

        public void TrackRotation(IRotatable rotatable)
        {
            EnableSprinklers(rotatable.GetRotation());
        }
    }
}
