/*
 * Keeps a pool of interest point transforms that drones reserve while sparking, so one point
 * serves one drone at a time. It registers itself with the DroneController when its building is
 * placed. Reserve takes a random free point out of the pool and Release puts it back.
 */
using System.Collections.Generic;
using View.Buildings;
using UnityEngine;
using Utils;

public class DroneInterestPoints : MonoBehaviour, ICallOnPlace
{
    [SerializeField] private Transform[] _interestPoints;
    private List<Transform> _availableInterestPoints;
    

    // Start is called before the first frame update
    void Start()
    {
        // The pool starts with every configured point free.
        _availableInterestPoints = new List<Transform>();
        if(_interestPoints.Length > 0)
        {
            _availableInterestPoints.AddRange(_interestPoints);
        }    
    }

    public Transform ReserveInterestPoint()
    {
        // An empty pool logs an error and returns null; the drone then ends its spark attempt on
        // the next frame.
        if(_availableInterestPoints.Count == 0)
        {
            Debug.LogError("No interest points for drone laser sparking on " + name + ".");
            return null;
        }
        var chosenInterestPoint = _availableInterestPoints.ChooseOne();
        _availableInterestPoints.Remove(chosenInterestPoint);
        return chosenInterestPoint;
    }

    public void ReleaseInterestPoint(Transform interestPoint)
    {
        // The Contains check keeps a point from entering the pool twice if it is released more
        // than once.
        if(!_availableInterestPoints.Contains(interestPoint))
        {
            _availableInterestPoints.Add(interestPoint);
        }
    }

    public void PlaceBuilding(bool isLoadingFromSave)
    {
        // Registers only when a controller exists; a building placed later replaces the earlier
        // one as the controller's pool.
        if (DroneController.Instance)
        {
            DroneController.Instance.SetInterestPoints(this);
        }
    }
}
