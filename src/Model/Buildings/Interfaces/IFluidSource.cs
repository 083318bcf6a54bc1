using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Model.Buildings.Interfaces
{
    /// <summary>
    /// Implemented by buildings that need fluid at set tile intervals.
    /// </summary>
    public interface IFluidSource
    {
        /// <summary>
        /// Provides the tile intervals from which the fluid source should check for fluid presence.
        /// This Dictionary is created based on intervals provided in a list of Vector2Int.
        /// <para><b>Key</b>: the dependent coordinate on the X or Y axis, depends of the context (<b>healthResource</b>)
        /// </para>
        /// <para><b>Value</b>: the independent interval coordinates, it should always be a Vector2Int</para>
        /// Healhty resource depending on interval, X == 0: vertical interval, Y == 0: horizontal interval
        /// <para><b>Example:</b> we have a 3 x 3 building with an entry point interval
        /// and another one alongside on the X axis.
        /// The building will return the following:
        /// <code>
        /// {
        ///     {
        ///        0, Vector2Int(0, 1)
        ///     },
        ///     {
        ///        2, Vector2Int(0, 0)
        ///     }
        /// }
        /// </code>
        /// As we go from left to right and from bottom to top as follows:
        ///
        /// 010
        /// 000
        /// 000
        ///
        /// 000
        /// 000
        /// 100
        /// </para>
        /// </summary>
        public Dictionary<int, List<Vector2Int>> TileIntervals();
    }
}
