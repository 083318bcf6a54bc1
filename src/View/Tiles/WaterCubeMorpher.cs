/*
 * Animates a tile's water cube mesh from a sunken start shape up to the tile's water height, then
 * may swap it for a flat quad. SetStartingState must run first: it stores the tile, fills the
 * index list, and either shows the quad at once or plays the blend. PlayWaterBlend drops nine
 * tracked vertices to start heights based on their neighbours. A coroutine then lerps them to the
 * surface and refreshes the tile visuals halfway. When no edge neighbour is a dry riverbed, it
 * hides the cube behind the quad after a further wait.
 */
namespace View.Tiles
{
    using System.Collections;
    using System.Collections.Generic;
    using Framework;
    using Gameplay;
    using Model;
    using UnityEngine;
    using View.Tiles.New.Landscape;
    using static Model.TypeExtensions;

    public class WaterCubeMorpher : MonoBehaviour
    {
        /// <summary>
        /// Start y for the centre vertex; outerVertexOffset is the start for all nine tracked
        /// vertices before neighbour adjustment.
        /// </summary>
        [SerializeField] private float middleVertexOffset = -0.5f;
        [SerializeField] private float outerVertexOffset = -0.75f;
        /// <summary>
        /// Each entry pairs a neighbour direction on x and z with the cube mesh vertex it moves;
        /// the indices must match the mesh's vertex order.
        /// </summary>
        private VertDirIdx _topLeft = new VertDirIdx(-1, 1, 10);
        private VertDirIdx _top = new VertDirIdx(0, 1, 6);
        private VertDirIdx _topRight = new VertDirIdx(1, 1, 0);

        private VertDirIdx _midLeft = new VertDirIdx(-1, 0, 14);
        private VertDirIdx _mid = new VertDirIdx(0, 0, 4);
        private VertDirIdx _midRight = new VertDirIdx(1, 0, 3);

        private VertDirIdx _botLeft = new VertDirIdx(-1, -1, 16);
        private VertDirIdx _bot = new VertDirIdx(0, -1, 12);
        private VertDirIdx _botRight = new VertDirIdx(1, -1, 8);

        [SerializeField] private MeshFilter waterCube;
        [SerializeField] private GameObject waterQuad;

        private GameplayTile _tile;

        /// <summary>
        /// The nine tracked vertex indices, filled in Awake.
        /// </summary>
        private List<int> _indices;

        /// <summary>
        /// Handle of the running blend, set back to null when the coroutine ends.
        /// </summary>
        private IEnumerator _blendRoutine;

        /// <summary>
        /// SetStartingState also calls this, so the list is filled even if that call comes before
        /// Unity's Awake; each call rebuilds it.
        /// </summary>
        private void Awake()
        {
            _indices = new List<int>
            {
                _topLeft.idx,
                _top.idx,
                _topRight.idx,
                _midLeft.idx,
                _mid.idx,
                _midRight.idx,
                _botLeft.idx,
                _bot.idx,
                _botRight.idx
            };
        }

        /// <summary>
        /// Applies the type to the tile, shows the quad with that type's water surface material and
        /// hides the cube.
        /// </summary>
        private void HideCube(Type type)
        {
            _tile.UpdateVisuals(type);
            waterQuad.SetActive(true);
            waterQuad.GetComponent<Renderer>().sharedMaterial = TileMaterialHelper
                .Instance.GetMaterialWaterSurface(type);
            this.waterCube.gameObject.SetActive(false);
        }

        /// <summary>
        /// True unless one of the four edge neighbours is a dry riverbed; with no neighbours it
        /// stays true.
        /// </summary>
        private bool ShouldBeReplacedWithQuad()
        {
            var shouldBeReplacedWithQuad = true;

            foreach (var neighbourData in _tile.GetFourAdjNeighbourTiles())
            {
                if (neighbourData.neighbour.type == Type.DryRiverbed)
                {
                    shouldBeReplacedWithQuad = false;
                    break;
                }
            }

            return shouldBeReplacedWithQuad;
        }

        /// <summary>
        /// Precondition for every other public path, since the blend and the quad check both read
        /// _tile.
        /// </summary>
        public void SetStartingState(GameplayTile gameplayTile, Type type)
        {
            _tile = gameplayTile;

            Awake();

            if (ShouldBeReplacedWithQuad())
            {
                HideCube(type);
            }
            else
            {
                PlayWaterBlend(type);
            }
        }

        /// <summary>
        /// Reactivates the cube and restarts from the start shape each call, so it can run again on
        /// a tile that already shows the quad.
        /// </summary>
        public void PlayWaterBlend(Type to)
        {
            this.waterCube.gameObject.SetActive(true);
            this.waterCube.GetComponent<Renderer>().sharedMaterial =
                TileMaterialHelper.Instance.GetMaterialWaterSurface(to);
            this.MoveVertsToStartPositions();

            // Lava lasts 0.35 s and other types 0.13 s, so after the 1.5 scale below the blends
            // run 0.525 s and 0.195 s.
            var duration = to.IsLavaType() ? 0.35f : 0.13f;

            // increase duration by 50%
            duration *= 1.5f;

            this._blendRoutine = LerpVertsToEndingPosition(duration);
            StartCoroutine(this._blendRoutine);
        }

        /// <summary>
        /// Sets all nine to outerVertexOffset, sets the centre to middleVertexOffset, and raises
        /// edge and corner vertices whose neighbour holds river or lava to water height. Some
        /// directions are applied twice, but each call writes the same value, so repeats change
        /// nothing.
        /// </summary>
        private void MoveVertsToStartPositions()
        {
            this.waterCube.gameObject.SetActive(true);

            // Reading mesh rather than sharedMesh gives this object its own copy, so edits do not
            // reach other cubes.
            var vertices = this.waterCube.mesh.vertices;

            foreach (var index in this._indices)
            {
                vertices[index].y = this.outerVertexOffset;
            }

            this.MoveVertToStartBasedOnNeighbour(this._topLeft, ref vertices);
            this.MoveVertToStartBasedOnNeighbour(this._top, ref vertices);

            this.MoveVertToStartBasedOnNeighbour(this._midLeft, ref vertices);
            this.MoveVertToStartBasedOnNeighbour(this._top, ref vertices);

            this.MoveVertToStartBasedOnNeighbour(this._topRight, ref vertices);
            this.MoveVertToStartBasedOnNeighbour(this._top, ref vertices);

            this.MoveVertToStartBasedOnNeighbour(this._midRight, ref vertices);
            this.MoveVertToStartBasedOnNeighbour(this._midLeft, ref vertices);

            this.MoveVertToStartBasedOnNeighbour(this._mid, ref vertices);

            this.MoveVertToStartBasedOnNeighbour(this._midRight, ref vertices);

            this.MoveVertToStartBasedOnNeighbour(this._botLeft, ref vertices);
            this.MoveVertToStartBasedOnNeighbour(this._bot, ref vertices);

            this.MoveVertToStartBasedOnNeighbour(this._midLeft, ref vertices);
            this.MoveVertToStartBasedOnNeighbour(this._bot, ref vertices);

            this.MoveVertToStartBasedOnNeighbour(this._botRight, ref vertices);
            this.MoveVertToStartBasedOnNeighbour(this._bot, ref vertices);

            this.MoveVertToStartBasedOnNeighbour(this._midRight, ref vertices);

            // The array from mesh.vertices is a copy, so it must be assigned back for the edits to
            // show.
            this.waterCube.mesh.vertices = vertices;
        }

        /// <summary>
        /// Records each tracked vertex's start y, then each frame moves all nine with one shared
        /// factor toward the tile height minus 0.5 until the elapsed time reaches duration.
        /// </summary>
        private IEnumerator LerpVertsToEndingPosition(float duration)
        {
            var mesh = this.waterCube.mesh;

            var startPositions = new Dictionary<int, float>();
            foreach (var i in _indices)
            {
                startPositions[i] = mesh.vertices[i].y;
            }

            var lerpTime = 0.0f;

            var hasUpdatedShader = false;

            while (lerpTime < duration)
            {
                lerpTime += Time.deltaTime;

                var vertices = mesh.vertices;
                // Recomputed every frame; only y of the converted point is used, e.g. height 2
                // gives 1.5, which is local 0.5 for an unrotated, unscaled object at world y 1.
                var end = _tile.UnderlyingTile.height - 0.5f;
                var endVector = this
                    .transform.InverseTransformPoint(new Vector3(0, end, 0));

                foreach (var i in _indices)
                {
                    // Mathf.Lerp clamps t to 0..1, so the vertices never pass the target.
                    var t = Easing.Ease(0.0f, 1.0f, lerpTime / duration, EasingType.Uniform);

                    vertices[i].y = Mathf.Lerp(startPositions[i], endVector.y, t);
                }

                mesh.vertices = vertices;

                // At progress to 50%, set new type/texture as new tile has beem created/mapped
                if (lerpTime > duration * 0.50f && !hasUpdatedShader)
                {
                    hasUpdatedShader = true;
                    _tile.UpdateVisuals(_tile.type);
                }

                yield return null;
            }

            // After the motion the cube waits one more duration and gives way to the quad, unless
            // an edge neighbour is a dry riverbed, in which case the cube stays.
            if (this.ShouldBeReplacedWithQuad())
            {
                yield return new WaitForSeconds(duration);
                HideCube(this._tile.type);
            }

            this._blendRoutine = null;
        }

        /// <summary>
        /// The centre always takes middleVertexOffset. Other vertices take the tile's water height
        /// in the cube's local space only when the neighbour in their direction holds river or
        /// lava; otherwise, or with no neighbour, they keep their current y.
        /// </summary>
        private void MoveVertToStartBasedOnNeighbour(VertDirIdx v, ref Vector3[] vertices)
        {
            if (v.dX == 0 && v.dZ == 0)
            {
                vertices[v.idx].y = this.middleVertexOffset;
                return;
            }

            var neighbour = this._tile.GetNeighbourInDir(v.dX, v.dZ);
            var height = _tile.UnderlyingTile.height - 0.5f;
            var vec = this.waterCube.transform
                .InverseTransformPoint(new Vector3(0, height, 0));

            if (neighbour == null)
            {
                return;
            }

            if (neighbour.type.ContainsRiver() || neighbour.type.IsLavaType())
            {
                vertices[v.idx].y = vec.y;
            }
        }

        /// <summary>
        /// Editor markers for every cube vertex, coloured by which tracked index it is and white
        /// otherwise; while playing it reads the instance mesh so blend edits show.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (!Application.isEditor) return;

            if (!this.waterCube) return;

            var og = Application.isPlaying
                ? this.waterCube.mesh
                : this.waterCube.sharedMesh;

            for (var i = 0; i < og.vertices.Length; i++)
            {
                var vert = og.vertices[i];
                if (i == this._topRight.idx)
                {
                    Gizmos.color = Color.red;
                }
                else if (i == this._topLeft.idx)
                {
                    Gizmos.color = Color.green;
                }
                else if (i == this._botLeft.idx)
                {
                    Gizmos.color = Color.blue;
                }
                else if (i == this._botRight.idx)
                {
                    Gizmos.color = Color.yellow;
                }
                else if (i == this._top.idx)
                {
                    Gizmos.color = Color.magenta;
                }
                else if (i == this._midLeft.idx)
                {
                    Gizmos.color = new Color(1, 0.45f, 0);
                }
                else if (i == this._mid.idx)
                {
                    Gizmos.color = Color.black;
                }
                else if (i == this._midRight.idx)
                {
                    Gizmos.color = new Color(1, 0.50f, 0.50f);
                }
                else if (i == this._bot.idx)
                {
                    Gizmos.color = Color.cyan;
                }
                else
                {
                    Gizmos.color = Color.white;
                }

                Gizmos.DrawWireSphere(this.waterCube.transform.TransformPoint(vert), 0.1f);
            }
        }

        /// <summary>
        /// Neighbour offset in tile steps on x and z, plus the cube mesh vertex index it controls.
        /// </summary>
        private struct VertDirIdx
        {
            public int dX;
            public int dZ;
            public int idx;

            public VertDirIdx(int dX, int dZ, int idx)
            {
                this.dX = dX;
                this.dZ = dZ;
                this.idx = idx;
            }
        }
    }
}
