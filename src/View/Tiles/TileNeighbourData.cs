/*
 * Pairs a tile with one neighbour and the offset between them, with value equality and hashing.
 */
using Controller;
using Data;
using Framework;
using Model;
using UnityEngine;
using View.Tiles;
using View.Tiles.Gameplay;

namespace View.Tiles
{
    /// <summary>
    /// Custom struct for storing neighbouring tiles
    /// </summary>
    public struct TileNeighbourData
    {
        /// <summary>
        /// The x and z offsets from original to neighbour.
        /// </summary>
        public int deltaX;
        public int deltaZ;
        public GameplayTile original;
        public GameplayTile neighbour;

        public TileNeighbourData(int deltaX, int deltaZ, GameplayTile original, GameplayTile neighbour)
        {
            this.deltaX = deltaX;
            this.deltaZ = deltaZ;
            this.original = original;
            this.neighbour = neighbour;
        }

        public bool Equals(TileNeighbourData other)
        {
            // Compares tiles with static object.Equals, which handles null on either side.
            return deltaX == other.deltaX && deltaZ == other.deltaZ && Equals(original, other.original) && Equals(neighbour, other.neighbour);
        }

        public override bool Equals(object obj)
        {
            // A null or boxed value of another type is never equal.
            if (ReferenceEquals(null, obj)) return false;
            return obj is TileNeighbourData other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-by-397 combining wrap on overflow instead of throwing.
            // Example: deltaX 1 and deltaZ 0 give 397 before the tile hashes are mixed in.
            unchecked
            {
                int hashCode = deltaX;
                hashCode = (hashCode * 397) ^ deltaZ;
                // A null tile contributes 0 to the hash.
                hashCode = (hashCode * 397) ^ (original != null ? original.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (neighbour != null ? neighbour.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
