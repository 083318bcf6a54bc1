/*
 * Cuts a rectangle into smaller ones by repeated random binary splits until no piece can be split
 * without going below a minimum size. SplitOnce chooses the axis from the rectangle's shape, and
 * Split recurses on both halves and returns only the leaves. The cut positions come from
 * UnityEngine.Random, not from MapGenData.random.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace MapGeneration
{
    public static class RectSplitter
    {
        [CanBeNull]
        private static List<Rect> SplitOnce(this Rect aSource, Vector2 aMinSize)
        {
            var minRatio = aMinSize.x / aMinSize.y;

            // A rectangle wider than the minimum's aspect ratio is cut across x; if it is too
            // narrow to split, null is returned without trying the y axis.
            if (aSource.width > aSource.height * minRatio)
            {
                if (aSource.width > aMinSize.x * 2f)
                {
                    var lMaxSplit = aSource.width - aMinSize.x * 2f;
                    // lSplit lies between the minimum width and width minus it, so both pieces
                    // keep at least the minimum; e.g. width 10 with minimum 3 gives lSplit and
                    // each piece's width from 3 to 7.
                    var lSplit = Random.Range(0f, lMaxSplit) + aMinSize.x;
                    var lChild1 = aSource;
                    var lChild2 = aSource;
                    lChild1.xMax -= lSplit;
                    lChild2.xMin = lChild1.xMax;
                    return new List<Rect> { lChild1, lChild2 };
                }

                return null;
            }

            if (aSource.height > aMinSize.y * 2f)
            {
                var lMaxSplit = aSource.height - aMinSize.y * 2f;
                var lSplit = Random.Range(0f, lMaxSplit) + aMinSize.y;
                var lChild1 = aSource;
                var lChild2 = aSource;
                lChild1.yMax -= lSplit;
                lChild2.yMin = lChild1.yMax;
                return new List<Rect> { lChild1, lChild2 };
            }

            return null;
        }

        [Pure]
        public static List<Rect> Split(this Rect aSource, Vector2 aMinSize)
        {
            var lResult = new List<Rect>();
            var lSplit = SplitOnce(aSource, aMinSize);
            if (lSplit != null)
            {
                foreach (var lRect in lSplit)
                {
                    // Each half is split again until SplitOnce returns null.
                    lResult.AddRange(Split(lRect, aMinSize));
                }
            }
            else
            {
                lResult.Add(aSource);
            }

            return lResult;
        }
    }
}
