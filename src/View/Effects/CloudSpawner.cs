/*
 * Builds a mesh of one horizontal unit quad above each registered tile and uses it as the emission
 * shape of a cloud particle system. AddToMesh and RemoveFromMesh keep a set of tile surface
 * positions and rebuild the mesh only when that set changes. After each change the emission rate
 * is set in proportion to the tile count, and playback starts if the climate blackboard has
 * CloudForest set. Init runs lazily on the first add, and a remove before any add does nothing.
 */
using System.Collections.Generic;
using Controller;
using Framework;
using UnityEngine;
using View.Tiles.Gameplay;

namespace View.Effects
{
    public class CloudSpawner : SingletonBehaviour<CloudSpawner>
    {
        [SerializeField] private ParticleSystem cloudParticles;
        [SerializeField] private float spawnHeight = 1.5f;
        
        private Mesh _mesh;
        private List<Vector3> _vertices;
        private List<int> _triangles;
        private HashSet<Vector3> _tilePositions;
        
        /// <summary>
        /// The mesh is assigned to the particle shape once, and every later rebuild changes that
        /// same mesh in place.
        /// </summary>
        private void Init()
        {
            _mesh = new Mesh();
            _mesh.name = "CloudForestSpawnMesh";
            _tilePositions = new HashSet<Vector3>();
            _vertices = new List<Vector3>(400);
            _triangles = new List<int>(600);

            var shape = cloudParticles.shape;
            shape.mesh = _mesh;
        }
        
        public void AddToMesh(GameplayTile gameplayTile)
        {
            if (_mesh == null)
                Init();
            
            var pos = gameplayTile.GetSurfacePosition();
            
            // Tiles that share a surface position count only once, so a duplicate add changes
            // nothing but the emission refresh.
            if (!_tilePositions.Contains(pos))
            {
                _tilePositions.Add(pos);
                RefreshMesh();
            }
            
            RefreshCloudParticles();
        }
        
        public void RemoveFromMesh(GameplayTile gameplayTile)
        {
            if (_mesh == null)
                return;
            
            var pos = gameplayTile.GetSurfacePosition();
            
            if (_tilePositions.Contains(pos))
            {
                _tilePositions.Remove(pos);
                RefreshMesh();
            }
            
            RefreshCloudParticles();
        }

        private void RefreshMesh()
        {
            _vertices.Clear();
            _triangles.Clear();

            // With no tiles left, the particles stop and the method returns before the mesh data
            // is rewritten.
            if (_tilePositions.Count < 1)
            {
                cloudParticles.Stop();
                return;
            }

            foreach (var t in _tilePositions)
            {
                var middlePosition = t + Vector3.up * spawnHeight;

                // The corners sit 0.5 along x and z from a point spawnHeight above the surface,
                // which makes a 1×1 quad.
                var bl = middlePosition + (-Vector3.right - Vector3.forward) * 0.5f;
                var br = middlePosition + (-Vector3.right + Vector3.forward) * 0.5f;
                var tr = middlePosition + (Vector3.right + Vector3.forward) * 0.5f;
                var tl = middlePosition + (Vector3.right - Vector3.forward) * 0.5f;

                var vertexIndex = _vertices.Count;

                _vertices.AddRange(new[] { bl, br, tr, tl });
                // Two triangles per quad use indices (0,2,1) and (0,3,2), offset by vertexIndex,
                // so the second tile uses vertices 4 to 7.
                _triangles.AddRange(new[] { vertexIndex, vertexIndex + 2, vertexIndex + 1, vertexIndex, vertexIndex + 3, vertexIndex + 2 });
            }

            _mesh.SetVertices(_vertices);
            _mesh.SetTriangles(_triangles, 0);
            // Passing false keeps the CPU copy of the mesh readable, so later rebuilds can rewrite
            // it.
            _mesh.UploadMeshData(false);
            
            RefreshCloudParticles();
        }

        private void RefreshCloudParticles()
        {
            var emission = cloudParticles.emission;
            // For example, 40 tiles give 1 particle per second.
            emission.rateOverTime = 0.025f * _tilePositions.Count;

            // Playback only ever starts here, and stopping happens in RefreshMesh when the set is
            // empty.
            if (!cloudParticles.isPlaying && GameController.Instance.GameState.climateState.ClimateBlackboard
                    .GetValue("CloudForest"))
            {
                cloudParticles.Play();
            }
        }
    }
}
