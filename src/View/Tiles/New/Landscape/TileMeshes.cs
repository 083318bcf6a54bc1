/*
 * Configures one instantiated landscape piece prefab. Its ground, cliffs, water surface, waterfall
 * and particle children are positioned, given materials or destroyed according to the piece's
 * landscape type and heights. Callers use Init for ordinary pieces and InitConcrete for concrete
 * layers. Both receive a LandscapeTileSharedVisuals shared by all pieces of one vertex, so only
 * the first ocean piece keeps a water surface. Both methods also refresh the gameplay tile's
 * surface height, and the building's height where it applies, and finish by caching the ground and
 * water materials.
 */
using System;
using Framework;
using Model;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;
using View.Tiles.Landscape;
using Random = System.Random;

namespace View.Tiles.New.Landscape
{
    public class TileMeshes : MonoBehaviour
    {
        /// <summary>
        /// Init reads this to choose the ocean, river or other branch, so it must be set before
        /// Init runs.
        /// </summary>
        public LandscapeType landscapeType;

        public GameObject ground;
        public GameObject waterSurface;
        public GameObject cliff;
        public GameObject cliffWaterfall;
        public GameObject waterfall;
        public ParticleSystem[] waterfallSprays;
        public Material lavafallMat;
        public ParticleSystem[] lavafallSprays;
        public GameObject waveParticles;

        public Material cliffMat;
        public Material beachSlopeMat;
        public Material mapEdgeMat;

        /// <summary>
        /// Filled at the end of Init or InitConcrete from the ground and water renderers.
        /// </summary>
        [HideInInspector]
        public Material groundMaterial;
        [HideInInspector]
        public Material waterMaterial;

        /// <summary>
        /// Shader property id, looked up once and used by the waterfall property block.
        /// </summary>
        static readonly int WaterHeight = Shader.PropertyToID("_WaterHeight");

        /// <summary>
        /// minHeight is the lowest offset ground height among the vertex's corners, totalPieces is
        /// the number of pieces in the composite, and coords are the vertex's integer coordinates.
        /// The plain-quad path passes 0, 0 and zero.
        /// </summary>
        public void Init(Model.Type type, int height, Cell cell, float minHeight, int totalPieces, Vector2Int coords,
            LandscapeType[] allPresentLandscapeTypes, LandscapeTileSharedVisuals sharedVisuals)
        {
            // if there is a gameplayTile, sets its material
            if (cell != null && cell.GameplayTile)
            {
                ground.GetComponent<Renderer>().sharedMaterial =
                    TileMaterialHelper.Instance.GetMaterialForGround(cell.GameplayTile);
            }
            else
            {
                ground.GetComponent<Renderer>().sharedMaterial =
                    TileMaterialHelper.Instance.GetMaterialForGround(type);
            }


            transform.localPosition = Vector3.zero;

            // Ground height adds a per-type offset to the integer height. Without a cell, the old
            // type passed is None.
            var h = height +
                    TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(type,
                        cell != null ? cell.Tile.oldType : Model.Type.None);

            ground.transform.SetY(h);
            if (cell != null)
            {
                // Runs whenever a cell is given and assumes that cell has a gameplay tile.
                cell.GameplayTile.UpdateSurfaceHeight();
            }
            UpdateBuildingHeight(cell);

            // hide cliff if thingie
            if (totalPieces > 1 && Mathf.Approximately(h, minHeight) && coords.x != 0 && coords.y != 0)
            {
                // Reached for the lowest piece of a multi-piece composite on a vertex whose x and
                // y coordinates are both nonzero. Its cliff, cliff waterfall and waterfall are
                // removed, along with all fall particles.
                if (cliff)
                {
                    Destroy(cliff);
                }

                if (cliffWaterfall)
                {
                    Destroy(cliffWaterfall);
                }

                if (waterfall)
                {
                    Destroy(waterfall);
                    ClearAllFallParticles();
                }
            }

            if (cliff)
            {
                cliff.transform.SetY(h);
                cliff.GetComponent<Renderer>().sharedMaterial = cliffMat;
            }

            if (cliffWaterfall)
            {
                cliffWaterfall.transform.SetY(h);
                cliffWaterfall.GetComponent<Renderer>().sharedMaterial = cliffMat;
            }

            // The first ocean piece of a vertex keeps its water surface at a fixed level just
            // below -0.5 and registers it as the shared ocean quad. Later ocean pieces destroy
            // theirs, so the surface is drawn once.
            if (landscapeType == LandscapeType.Ocean)
            {
                if (sharedVisuals.oceanQuad == null)
                {
                    waterSurface.GetComponent<Renderer>().sharedMaterial =
                        TileMaterialHelper.Instance.GetMaterialWaterSurface(type);
                    waterSurface.transform.SetY(-0.5001f);
                    sharedVisuals.oceanQuad = waterSurface;
                }
                else
                {
                    Destroy(waterSurface);
                }

                // Ocean pieces on a cell with concrete height lose their cliffs.
                if (cell != null && cell.Tile.HasConcreteHeight())
                {
                    if (cliff)
                    {
                        Destroy(cliff);
                    }

                    if (cliffWaterfall)
                    {
                        Destroy(cliffWaterfall);
                    }
                }
            }
            else if (landscapeType == LandscapeType.River)
            {
                // River pieces always lose the flat water surface. A dry riverbed also loses the
                // waterfall and its particles.
                if (type == Model.Type.DryRiverbed)
                {
                    if (waterSurface)
                    {
                        Destroy(waterSurface);
                    }

                    if (waterfall)
                    {
                        Destroy(waterfall);
                        ClearAllFallParticles();
                    }
                }
                else
                {
                    if (waterSurface)
                    {
                        Destroy(waterSurface);
                    }

                    if (waterfall)
                    {
                        // Example: with height 2 and minHeight 1, the waterfall sits at 1.76, its
                        // _WaterHeight is 1.24 and water sprays sit at 1.3. The property block
                        // sets the value per renderer without changing the shared material.
                        waterfall.transform.SetY(height - 0.24f);
                        MaterialPropertyBlock block = new MaterialPropertyBlock();
                        block.SetFloat(WaterHeight, minHeight + 0.24f);

                        waterfall.GetComponent<Renderer>().SetPropertyBlock(block);

                        // Lava swaps in the lavafall material and keeps only the lava sprays;
                        // water keeps only the water sprays.
                        if (type.IsLavaType())
                        {
                            waterfall.GetComponent<Renderer>().sharedMaterial = lavafallMat;
                            foreach (ParticleSystem t in lavafallSprays)
                            {
                                t.transform.SetY(minHeight + .35f);
                            }
                            ClearWaterfallParticles();
                        }
                        else
                        {
                            foreach (ParticleSystem t in waterfallSprays)
                            {
                                t.transform.SetY(minHeight + .3f);
                            }
                            ClearLavafallParticles();
                        }
                    }
                }

                // River cliffs are raised above the level set earlier. The cliff waterfall is
                // nudged up slightly and given the cliff material.
                if (cliff)
                {
                    cliff.transform.AddY(0.333f);
                }

                if (cliffWaterfall)
                {
                    cliffWaterfall.transform.AddY(.01f);
                    cliffWaterfall.GetComponent<Renderer>().sharedMaterial = cliffMat;
                }
            }
            else
            {
                // Pieces that are neither ocean nor river lose both the water surface and the
                // waterfall.
                if (waterSurface)
                {
                    Destroy(waterSurface);
                }

                if (waterfall)
                {
                    Destroy(waterfall);
                }
            }

            if (landscapeType == LandscapeType.Beach)
            {
                if (cliff)
                {
                    cliff.GetComponent<Renderer>().sharedMaterial = beachSlopeMat;
                }

                // Wave particles stay only when some corner of the vertex is Ocean.
                if (!allPresentLandscapeTypes.Contains(LandscapeType.Ocean) && waveParticles)
                {
                    MiscExtensions.SmartDestroy(waveParticles);
                }
            }


            // Materials are cached after all swaps, so they reflect the final assignment.
            if (ground)
            {
                groundMaterial = ground.GetComponent<Renderer>().sharedMaterial;
            }

            if (waterSurface)
            {
                waterMaterial = waterSurface.GetComponent<Renderer>().sharedMaterial;
            }
        }

        /// <summary>
        /// Concrete-layer counterpart of Init. The cell must be non-null, because its tile and
        /// gameplay tile are read directly.
        /// </summary>
        public void InitConcrete(int height, Cell cell, LandscapeTileSharedVisuals sharedVisuals)
        {
            // The forest-concrete and conservatory types use the granite concrete ground material;
            // every other cell uses plain concrete.
            ground.GetComponent<Renderer>().sharedMaterial =
                TileMaterialHelper.Instance.GetMaterialForGround(cell.Tile.type == Model.Type.DeciduousForestConcrete ||
                                                                 cell.Tile.type == Model.Type.DeciduousConservatory
                    ? Model.Type.GraniteConcrete
                    : Model.Type.Concrete);

            transform.localPosition = Vector3.zero;

            // The offset is computed as for Concrete with no old type, whatever the cell's own
            // type is.
            var h = height + TypeGroundHeightOffsetConfig.GetGroundOffsetFromHeightForType(Model.Type.Concrete,
                Model.Type.None);

            ground.transform.SetY(h);

            cell.GameplayTile.UpdateSurfaceHeight();
            // The building height is refreshed here only when the underlying tile's old type was
            // Concrete.
            if (cell.GameplayTile.UnderlyingTile.oldType == Model.Type.Concrete)
            {
                UpdateBuildingHeight(cell);
            }

            if (cliff)
            {
                cliff.transform.SetY(h);
                cliff.GetComponent<Renderer>().sharedMaterial = cliffMat;
            }

            // A negative concrete height keeps or registers the shared ocean surface with the
            // dirty ocean material, as in Init's ocean branch. Otherwise the water surface and
            // waterfall are removed.
            if (height < 0)
            {
                if (sharedVisuals.oceanQuad == null)
                {
                    waterSurface.GetComponent<Renderer>().sharedMaterial =
                        TileMaterialHelper.Instance.GetMaterialWaterSurface(Model.Type.DirtyOcean);
                    waterSurface.transform.SetY(-0.5001f);
                    sharedVisuals.oceanQuad = waterSurface;
                }
                else
                {
                    Destroy(waterSurface);
                }
            }
            else
            {
                if (waterSurface)
                {
                    Destroy(waterSurface);
                }

                if (waterfall)
                {
                    Destroy(waterfall);
                }
            }


            if (ground)
            {
                groundMaterial = ground.GetComponent<Renderer>().sharedMaterial;
            }

            if (waterSurface)
            {
                waterMaterial = waterSurface.GetComponent<Renderer>().sharedMaterial;
            }
        }

        /// <summary>
        /// Refreshes the building only from the cell whose X and Z match the building's own. Does
        /// nothing when the cell, gameplay tile or building is missing.
        /// </summary>
        void UpdateBuildingHeight(Cell c)
        {
            if (c == null || c.GameplayTile == null || c.GameplayTile.Building == null ||
                c.GameplayTile.Building.X != c.X || c.GameplayTile.Building.Z != c.Z)
            {
                return;
            }

            c.GameplayTile.Building.UpdateInWorldHeight();
        }

        /// <summary>
        /// These helpers destroy the spray GameObjects, while the arrays keep their references.
        /// </summary>
        void ClearAllFallParticles()
        {
            foreach (var spray in waterfallSprays)
            {
                Destroy(spray.gameObject);
            }
            foreach (var spray in lavafallSprays)
            {
                Destroy(spray.gameObject);
            }
        }

        void ClearWaterfallParticles()
        {
            foreach (var spray in waterfallSprays)
            {
                Destroy(spray.gameObject);
            }
        }

        void ClearLavafallParticles()
        {
            foreach (var spray in lavafallSprays)
            {
                Destroy(spray.gameObject);
            }
        }
        
    }
}
