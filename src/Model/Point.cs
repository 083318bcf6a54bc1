/*
 * Holds a grid coordinate and its world-space vector, whose read-out V is nudged a quarter unit
 * toward vectorOffset.
 */
using System;
using UnityEngine;

namespace Model
{
    [Serializable]
    public class Point
    {
        private Vector2 _v;
        /// <summary>
        /// A zero vectorOffset normalizes to zero and leaves _v unchanged. An offset of (3,4)
        /// normalizes to (0.6,0.8) and adds (0.15,0.2).
        /// </summary>
        public Vector2 V { get { return _v + vectorOffset.normalized * 0.25f ; } }

        //this is a separate variable because setting it in PostLoad caused NullReferenceExceptions
        public Vector2 vectorOffset;
        public int x, y;
        public bool isCorner;

        public Point(int x, int y, Vector2 v)
        {
            this.x = x;
            this.y = y;
            this._v = v;
            this.isCorner = false;
        }

        public void AddToVector(Vector2 toAdd)
        {
            _v += toAdd;
        }
    }
}
