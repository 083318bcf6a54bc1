/*
 * Adds side pieces to a raised gameplay tile wherever a neighbour's concrete height is lower. On
 * Start it finds the parent tile and stops for heights below 1, or, when useConcreteHeight is set,
 * for tiles without concrete height. Otherwise it clears the parent transform, compares the
 * neighbours at (-1,0) and (0,-1), and spawns one piece for each lower neighbour.
 */
using System.Collections.Generic;
using Framework;
using UnityEngine;
using View.Tiles.Gameplay;

namespace View.Decor.City
{
    public class TileSidesDecorator : MonoBehaviour
    {
        [SerializeField] private Transform parent;
        [SerializeField] private List<GameObject> prefabs;
        [SerializeField] private bool useConcreteHeight;

        private GameplayTile _gT;
        
        void Start()
        {
            _gT = GetComponentInParent<GameplayTile>();

            if (!_gT) return;
            if (_gT.height < 1) return;
            if (useConcreteHeight && !_gT.UnderlyingTile.HasConcreteHeight()) return;

            // othertile is the (-1,0) neighbour and otherTile is the (0,-1) neighbour. Either may
            // be missing, which the checks below allow for.
            var othertile = _gT.GetNeighbourInDir(-1, 0);
            var otherTile = _gT.GetNeighbourInDir(0, -1);
            
            // Clearing before spawning leaves no earlier pieces under parent.
            DeleteObjects();

            if(othertile && othertile.UnderlyingTile.concreteHeight < _gT.UnderlyingTile.concreteHeight)
                SpawnSideObjects(1);
            if(otherTile && otherTile.UnderlyingTile.concreteHeight < _gT.UnderlyingTile.concreteHeight)
                SpawnSideObjects(-1);
        }

        private void SpawnSideObjects(int side)
        {
            // The prefab depends only on tile position. For example, X=3 and Z=4 with 3 prefabs
            // gives index 1, and the -1 side moves on to index 2.
            var i = _gT.X + _gT.Z;
            if (prefabs.Count > 0)
            {
                var idx = i % prefabs.Count;

                if (side < 0)
                {
                    idx = (idx + 1).WrapIndex(prefabs.Count);
                }

                var obj = Instantiate(prefabs[idx], parent);
                obj.transform.localPosition = Vector3.zero.WithY(0.2f);
                // A scale X of 1 or -1 mirrors the same prefab for the other side.
                obj.transform.SetScaleX(side);
                obj.transform.localRotation = Quaternion.Euler(0, 45, 0);
            }
        }

        private void DeleteObjects() => parent.DestroyChildren();
        
    }
}
