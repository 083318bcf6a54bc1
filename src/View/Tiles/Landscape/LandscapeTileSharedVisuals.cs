/*
 * Unity component exposing one ocean quad object assigned in the inspector.
 */
namespace View.Tiles.Landscape
{
    using Framework;
    using UnityEngine;

    public class LandscapeTileSharedVisuals : MonoBehaviour
    {
        public GameObject oceanQuad;

        public void CollapseMeshesIntoOneGO()
        {
        }
    }
}
