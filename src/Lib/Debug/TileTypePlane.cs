/*
 * Builds a debug preview of a single tile type. On Start it removes earlier tiles and sets the
 * ground plane's material for the type. It shows and textures the water plane only for water
 * texture types, then fills a 10 by 10 grid of gameplay tiles around this object. Any exception
 * during setup is logged instead of thrown, so a failing type can leave a partly built plane.
 */
using System;
using Framework;
using Model;
using TMPro;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;

namespace Lib.Debug
{
    public class TileTypePlane : MonoBehaviour
    {
        public Model.Type tileType;
        public GameObject groundPlane;
        public GameObject waterPlane;
        public Transform tilesParent;
        public GameplayTile gTPrefab;
        public TextMeshPro typeText;

        private void Start()
        {
            Generate();
        }

        private void UpdateText()
        {
            typeText.text = tileType.ToString();
            gameObject.name = tileType.ToString() + " plane";
        }

        private void Generate()
        {
            Clear();
            // The label stays hidden while tiles are generated.
            typeText.gameObject.SetActive(false);
            try
            {
                groundPlane.GetComponent<Renderer>().material =
                    ScriptableObjectSingleton<TileMaterialHelper>.Instance.GetMaterialForGround(tileType);
                if (tileType.IsWaterTextureType())
                {
                    waterPlane.gameObject.SetActive(true);
                    waterPlane.GetComponent<Renderer>().material =
                        ScriptableObjectSingleton<TileMaterialHelper>.Instance.GetMaterialWaterSurface(tileType);
                }
                else
                {
                    waterPlane.gameObject.SetActive(false);
                }

                // x and y each run from -5 to 4, which gives 100 tiles at whole-unit offsets from
                // this object, with y placed on world Z.
                for (int x = -5; x < 5; x++)
                {
                    for (int y = -5; y < 5; y++)
                    {
                        var tile = Instantiate(gTPrefab, transform.position + new Vector3(x, 0, y),
                            Quaternion.identity, tilesParent);
                        // Every tile starts as tileType with 0 as the second argument and the
                        // region held by the DebugRegion singleton.
                        tile.SetStartingState(tileType, 0, MonoSingleton<DebugRegion>.Instance.region);
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }
        }


        private void Clear()
        {
            // The water plane is hidden first so that a non-water type never keeps a previous
            // type's water.
            waterPlane.gameObject.SetActive(false);
            // Every child of tilesParent is removed through SmartDestroy, so calling Generate
            // again does not stack a second grid.
            foreach (Transform child in tilesParent)
            {
                child.gameObject.SmartDestroy();
            }
        }
    }
}
