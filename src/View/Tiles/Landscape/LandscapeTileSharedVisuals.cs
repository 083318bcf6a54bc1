namespace View.Tiles.Landscape
{
    using Framework;
    using UnityEngine;
    using TileExtensions = Extensions.TileExtensions;

    /// <summary>
    /// Holds the shared ocean quad reference; CollapseMeshesIntoOneGO currently does nothing.
    /// </summary>
    public class LandscapeTileSharedVisuals : MonoBehaviour
    {
        public GameObject oceanQuad;

        public void CollapseMeshesIntoOneGO()
        {
        }
    }
}
