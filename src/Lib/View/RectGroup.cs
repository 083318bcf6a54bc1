/*
 * Splits a width by height area into equal square rects of maxRectSize, stored column by column.
 * It can enumerate them or find the rect that holds a point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Lib.View
{
    public class RectGroup : IEnumerable<Rect>
    {
        private readonly List<Rect> _rects;

        public RectGroup(int totalWidth, int totalHeight, int maxRectSize)
        {
            _rects = new List<Rect>();
            // Integer division drops any remainder. A width of 101 with size 20 gives 5 columns
            // covering 0 to 99, and a point at 100 then falls in no rect.
            int rectWidth = totalWidth / maxRectSize;
            int rectHeight = totalHeight / maxRectSize;

            for (int x = 0; x < rectWidth; x++)
            {
                for (int y = 0; y < rectHeight; y++)
                {
                    Rect rect = new Rect(new Vector2(x * maxRectSize, y * maxRectSize), new Vector2(maxRectSize, maxRectSize));
                    _rects.Add(rect);
                }
            }
        }

        /// <summary>
        /// Scans the list and returns the first rect containing the point, or null. Unity's
        /// Rect.Contains includes min edges and excludes max edges, so a shared edge belongs to the
        /// later rect.
        /// </summary>
        public Rect? GetRectForCoordinates(Vector2 coords)
        {
            foreach (Rect rect in _rects)
            {
                if (rect.Contains(coords))
                {
                    return rect;
                }
            }
            return null;
        }

        public IEnumerator<Rect> GetEnumerator()
        {
            return _rects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
