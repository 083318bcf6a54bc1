/*
 * Holds a list of landscape tiles; HidePlaneAndShowTiles deactivates this plane's own GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using View.Tiles.New.Landscape;

namespace Lib.View
{
    public class LandscapePlane : MonoBehaviour
    {
        public List<LandscapeTile> tilesBeingOptimised;

        public void HidePlaneAndShowTiles()
        {
            foreach (var tile in tilesBeingOptimised)
            {
            }
            gameObject.SetActive(false);
        }
    }
}
