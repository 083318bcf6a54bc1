/*
 * Implementers return the set of Building instances they count as recycled.
 */
using System.Collections.Generic;

namespace Model.Buildings.Interfaces
{
    public interface IHasRecyclingList
    {
        HashSet<Building> GetRecycledBuildingsList();
    }    
}
