/*
 * Records one tile change as before and after values plus side effects: type, height, resources
 * and affecting buildings to add or remove, concrete height, radioactivity, pipe and fire amounts,
 * and two event flags. Old type and height are read from the Tile when the Delta is built. It must
 * therefore be constructed before the tile is modified, or old and new values will match. Equals
 * and GetHashCode cover the same fields and treat the four lists by reference, so equal deltas
 * always hash alike.
 */
using System.Collections.Generic;
using Model.Buildings;
using UnityEngine;

namespace Model.Commands
{
    [System.Serializable]
    public class Delta
    {
        public int x;
        public int z;

        public Type oldType;
        public Type newType;

        public int oldHeight;
        public int newHeight;

        public List<Resource> resourcesToAdd;
        public List<Resource> resourcesToRemove;

        public List<Building> affectingBuildingsToAdd;
        public List<Building> affectingBuildingsToRemove;

        public bool shouldUpdateTile;

        public int newConcreteHeight;

        public int radioactivityDelta;
        public int pipeDelta;
        public int fireDelta;

        public bool negativeEffect;
        public bool minorEvent;

        /// <summary>
        /// Every optional argument has a default. Only newHeight's -99 is treated specially and
        /// replaced by the tile's current height; newConcreteHeight's -98 and the -1 defaults for
        /// radioactivity, pipe and fire are stored as given.
        /// </summary>
        public Delta(Tile t, Type newType,
            List<Resource> resourcesToAdd = null,
            List<Resource> resourcesToRemove = null,
            int newHeight = -99,
            List<Building> affectingBuildingsToAdd = null,
            List<Building> affectingBuildingsToRemove = null,
            bool shouldUpdateTile = true,
            int newConcreteHeight = -98,
            int radioactivityDelta = -1,
            int pipeDelta = -1,
            int fireDelta = -1,
            bool negativeEffect = false,
            bool minorEvent = false
            )
        {
            x = t.x;
            z = t.z;
            oldType = t.type;
            this.newType = newType;

            // The lists are held by reference rather than copied, and stay null when omitted.
            this.resourcesToAdd = resourcesToAdd;
            this.resourcesToRemove = resourcesToRemove;

            this.affectingBuildingsToAdd = affectingBuildingsToAdd;
            this.affectingBuildingsToRemove = affectingBuildingsToRemove;

            this.shouldUpdateTile = shouldUpdateTile;

            this.newConcreteHeight = newConcreteHeight;

            oldHeight = t.height;
            // For example, a tile at height 3 with newHeight omitted gives oldHeight 3 and
            // newHeight 3, while passing 5 gives 3 and 5.
            this.newHeight = newHeight == -99 ? t.height : newHeight;

            this.radioactivityDelta = radioactivityDelta;
            this.pipeDelta = pipeDelta;
            this.fireDelta = fireDelta;

            this.negativeEffect = negativeEffect;
            this.minorEvent = minorEvent;
        }

        /// <summary>
        /// Lists are compared with ==, which for List is reference equality, so two deltas holding
        /// separate lists with the same items are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            Delta other = (Delta)obj;
            return x == other.x && z == other.z &&
                   oldType == other.oldType && newType == other.newType &&
                   oldHeight == other.oldHeight && newHeight == other.newHeight &&
                   resourcesToAdd == other.resourcesToAdd &&
                   resourcesToRemove == other.resourcesToRemove &&
                   affectingBuildingsToAdd == other.affectingBuildingsToAdd &&
                   affectingBuildingsToRemove == other.affectingBuildingsToRemove &&
                   shouldUpdateTile == other.shouldUpdateTile &&
                   radioactivityDelta == other.radioactivityDelta &&
                   fireDelta == other.fireDelta &&
                   newConcreteHeight == other.newConcreteHeight &&
                   pipeDelta == other.pipeDelta &&
                   negativeEffect == other.negativeEffect &&
                   minorEvent == other.minorEvent;
        }

        /// <summary>
        /// Uses exactly the fields Equals compares. List hashes are reference-based and null lists
        /// contribute 0, which matches the reference comparison in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = x.GetHashCode();
                hashCode = (hashCode * 397) ^ z.GetHashCode();
                hashCode = (hashCode * 397) ^ oldType.GetHashCode();
                hashCode = (hashCode * 397) ^ newType.GetHashCode();
                hashCode = (hashCode * 397) ^ oldHeight.GetHashCode();
                hashCode = (hashCode * 397) ^ newHeight.GetHashCode();
                hashCode = (hashCode * 397) ^ (resourcesToAdd != null ? resourcesToAdd.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (resourcesToRemove != null ? resourcesToRemove.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (affectingBuildingsToAdd != null ? affectingBuildingsToAdd.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (affectingBuildingsToRemove != null ? affectingBuildingsToRemove.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ shouldUpdateTile.GetHashCode();
                hashCode = (hashCode * 397) ^ newConcreteHeight.GetHashCode();
                hashCode = (hashCode * 397) ^ radioactivityDelta;
                hashCode = (hashCode * 397) ^ pipeDelta;
                hashCode = (hashCode * 397) ^ fireDelta;
                hashCode = (hashCode * 397) ^ negativeEffect.GetHashCode();
                hashCode = (hashCode * 397) ^ minorEvent.GetHashCode();
                
                return hashCode;
            }
        }
    }
}
