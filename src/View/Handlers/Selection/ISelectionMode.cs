using Model;
using UnityEngine;
using View.Buildings;
using View.Tiles.Gameplay;

namespace View.Handlers.Selection
{
    /// <summary>
    /// One input scheme for placing buildings.
    /// </summary>
    public interface ISelectionMode
    {
        /// <summary>
        /// gets the current position of the cursor, depending on what's being used to select
        /// </summary>
        /// <returns></returns>
        Vector2 GetCursorPosition();

        /// <summary>
        /// is input attempting to place the currently hovered building type?
        /// </summary>
        /// <returns></returns>
        bool WasPlaceBuildingButtonPressed();

        /// <summary>
        /// is input attempting to cancel placement of the currently hovered building type?
        /// </summary>
        /// <returns></returns>
        bool WasCancelBuildingButtonPressed();

        /// <summary>
        /// is input attempting to rotate the currently hovered building type?
        /// </summary>
        /// <returns></returns>
        bool WasRotateForwardsButtonPressed();

        /// <summary>
        /// is input attempting to rotate the currently hovered building type?
        /// </summary>
        /// <returns></returns>
        bool WasRotateBackwardsButtonPressed();

        /// <summary>
        /// used for input logic unique to the type
        /// </summary>
        void RunAdditionalInputLogic();

        /// <summary>
        /// the tile that should be used as a start point for spawning a building. If there's none, will be null
        /// </summary>
        /// <returns></returns>
        GameplayTile GetInitialTileToSpawnBuilding();

        /// <summary>
        /// returns whether or not the cursor is currently outside the bounds of what's allowed for selection on-screen
        /// </summary>
        /// <returns></returns>
        bool UpdatePositionOutOfBounds();//we do this check to see whether we're outside of our bounds so we can return true or false

        /// <summary>
        /// Bool so we know whether to make anything attached to the cursor visible in the case it's disabled (like trying
        /// to place a building <i>between</i> the available positions in a 1-long intersection. The cursor being
        /// hidden while the selected building would be showing a warning highlight).
        /// A bit of a hack job, but when moving a building from off-map to on-map,
        /// the building wouldn't become highlighted if check was in fixedUpdate, so the cursor was getting visible
        /// before the logic had run and essentially blocking the highlight.
        /// </summary>
        bool UpdateWithCursor();
    }
}
