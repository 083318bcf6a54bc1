/*
 * Packages a list of tile Deltas, either generated by a Building or passed in directly, together
 * with values derived from them: a currency change, a summed climate impact, the mean tile
 * position and the tiles to lock. The building constructor runs its calculations only after deltas
 * are set, because each calculation reads them. The delta-only constructor skips the money
 * calculation and leaves currencyDelta at zero. Equality and hashing use the building, the delta
 * list reference, currencyDelta and isPlayerCommand.
 */
using System.Collections.Generic;
using Model.Buildings;
using UnityEngine;

namespace Model.Commands
{
    [System.Serializable]
    public class Command
    {
        public Building building;
        public List<Delta> deltas;
        public int currencyDelta;
        public bool isPlayerCommand;
        /// <summary>
        /// Null-safe, so a command whose impact was never assigned reports no impact instead of
        /// throwing.
        /// </summary>
        public bool HasClimateImpact => ClimateImpact != null && ClimateImpact.HasImpact();
        public Data.ClimateImpact ClimateImpact { get; set; }
        
        /// <summary>
        /// Mean (x, z) of all deltas, filled by CalcDeltaCoM in both constructors; tile x maps to
        /// Vector2.x and tile z to Vector2.y.
        /// </summary>
        private Vector2 _deltaCoM;
        public Vector2 GetCommandCenterPoint => _deltaCoM;

        public List<Vector2Int> TilesToLock
        {
            get => _tilesToLock;
            set => _tilesToLock = value;
        }

        private List<Vector2Int> _tilesToLock = new List<Vector2Int>();

        public Command(Building building, bool isPlayerCommand = false)
        {
            this.building = building;
            deltas = this.building.GenerateDeltasForBuilding();
            _tilesToLock = new List<Vector2Int>();
            if (building.CoordsToLock != null)
            {
                // Copies the building's list, so later edits to either list do not affect the
                // other; a null source leaves the empty list made above.
                _tilesToLock = new List<Vector2Int>(this.building.CoordsToLock);
            }
            this.isPlayerCommand = isPlayerCommand;
            CalcMoneyDelta();
            ClimateImpact = CalcClimateImpactForBuilding();
            CalcDeltaCoM();
        }

        public Command(List<Delta> deltas)
        {
            building = null;
            this.deltas = deltas;
            isPlayerCommand = false;
            currencyDelta = 0;
            _tilesToLock = new List<Vector2Int>();
            ClimateImpact = CalcClimateImpactForDeltas();
            CalcDeltaCoM();
        }

        /// <summary>
        /// Starts from minus the building cost and adds 1 for each delta that really changes type
        /// into one that generates currency. For example, cost 5 with 2 such deltas out of 3 gives
        /// -3. It needs building to be set, so only the building constructor calls it.
        /// </summary>
        private int CalcMoneyDelta()
        {
            currencyDelta = -building.Cost;
            foreach (Delta d in deltas)
            {
                if (d.oldType != d.newType && d.newType.WillGenerateCurrency())
                {
                    currencyDelta++;
                }
            }

            return currencyDelta;
        }    
        
        /// <summary>
        /// Averages the delta coordinates: deltas at (1,2) and (3,4) give (2,3).
        /// </summary>
        private Vector2 CalcDeltaCoM()
        {
            _deltaCoM = Vector2.zero;
            int count = 0;
            foreach (Delta d in deltas)
            {
                _deltaCoM += new Vector2(d.x, d.z);
                count++;
            }

            _deltaCoM /= count;
            
            return _deltaCoM;
        }

        /// <summary>
        /// Adds the building's own impact to the summed per-tile impacts of its deltas, starting
        /// from a fresh ClimateImpact.
        /// </summary>
        private Data.ClimateImpact CalcClimateImpactForBuilding()
        {
            return Data.ClimateImpact.AddTwoClimateImpacts(Data.ClimateImpact.AddTwoClimateImpacts(new Data.ClimateImpact(), building.ClimateImpact), CalcClimateImpactForDeltas());
        }

        /// <summary>
        /// Sums the configured per-tile impact of each delta's new type. Deltas whose type does not
        /// change, or whose new type has no climate impact, add nothing.
        /// </summary>
        private Data.ClimateImpact CalcClimateImpactForDeltas()
        {
            Data.ClimateImpact totalClimateImpact = new Data.ClimateImpact();
            foreach (Delta d in deltas)
            {
                if (d.newType != d.oldType && d.newType.HasClimateImpact())
                {
                    Data.ClimateImpact newTypeClimateImpact = Framework.ScriptableObjectSingleton<Data.ClimateTypeImpactConfig>.Instance.GetPerTileImpactForType(d.newType);
                    totalClimateImpact = Data.ClimateImpact.AddTwoClimateImpacts(totalClimateImpact, newTypeClimateImpact);
                }
            }

            return totalClimateImpact;
        }

        #region Equal and HashCode

        /// <summary>
        /// building and deltas go through object.Equals, which for the List is reference equality,
        /// so two commands with equal but separate delta lists are not equal.
        /// </summary>
        protected bool Equals(Command other)
        {
            return object.Equals(building, other.building) && 
                   object.Equals(deltas, other.deltas) && 
                   currencyDelta == other.currencyDelta && 
                   isPlayerCommand == other.isPlayerCommand;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if(obj.GetType() != this.GetType()) return false;
            
            return Equals((Command)obj);
        }

        /// <summary>
        /// Combines the same four fields as Equals with the multiply-by-397-and-xor pattern;
        /// unchecked lets the products wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = isPlayerCommand.GetHashCode();
                hashCode = (hashCode * 397) ^ (building != null ? building.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (deltas != null ? deltas.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ currencyDelta;
                return hashCode;
            }
        }

        #endregion
    }
}
