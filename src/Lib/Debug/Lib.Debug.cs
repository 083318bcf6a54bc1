/*
 * Debug actions that hide or show map parts, count scene objects and materials, and merge
 * landscape meshes by material. Toggles reach objects either through the MapController singleton's
 * tile lists or by scanning every MeshRenderer in the scene and matching lower-cased object names.
 * The batch methods gather renderers under landscape tiles whose shared material is one of the
 * serialized materials, disable those renderers, and add new CombinedMesh objects that draw the
 * same geometry in world space. Nothing here restores batched renderers or swapped meshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Controller.Map;
using UnityEngine;
using Utils;
using View.Decor;
using View.Tiles.Gameplay;
using View.Tiles.Landscape;
using View.Tiles.New.Landscape;

namespace Lib.Debug
{
	public class DebuggingPanel : MonoBehaviour
	{
		/// <summary>
		/// Scene object that ReplaceOceanTilesWithOneLargeQuad shows in place of the per-tile ocean
		/// quads.
		/// </summary>
		[SerializeField]
		private GameObject oceanQuad;

		/// <summary>
		/// Mesh that ReplaceCliffWithQuads assigns to every filter on a cliff-named object.
		/// </summary>
		[SerializeField]
		private Mesh quad;

		/// <summary>
		/// The batch methods compare these by reference, so a renderer using an instanced copy of a
		/// material is not collected.
		/// </summary>
		[SerializeField]
		private Material groundMat;

		[SerializeField]
		private Material cliffMat;

		[SerializeField]
		private Material waterFloor;

		[SerializeField]
		private Material water;

		/// <summary>
		/// Hides or shows only the decorator object under each gameplay tile's visuals; the tiles
		/// themselves stay as they are.
		/// </summary>
		public void ToggleDecorations(bool on)
		{
			foreach (GameplayTile tile in MonoSingleton<MapController>.Instance.GetAllGameplayTiles())
			{
				tile.CellVisuals.TileDecorator.gameObject.SetActive(on);
			}
		}

		public void ToggleGameplayTiles(bool on)
		{
			foreach (GameplayTile tile in MonoSingleton<MapController>.Instance.GetAllGameplayTiles())
			{
				tile.gameObject.SetActive(on);
			}
		}

		public void ToggleLandscapeTiles(bool on)
		{
			foreach (LandscapeTile tile in MonoSingleton<MapController>.Instance.GetAllLandscapeTiles())
			{
				tile.gameObject.SetActive(on);
			}
		}

		public void ToggleClimateVegetationObjects(bool on)
		{
			// Passing true includes inactive objects, so a later call with on set to true can find
			// and reactivate what an earlier false call hid.
			foreach (ClimateVegetationEnabler enabler in FindObjectsOfType<ClimateVegetationEnabler>(true))
			{
				enabler.gameObject.SetActive(on);
			}
			foreach (ClimateVegetationSpawner spawner in FindObjectsOfType<ClimateVegetationSpawner>(true))
			{
				spawner.gameObject.SetActive(on);
			}
			foreach (ClimateVegetationSyncer syncer in FindObjectsOfType<ClimateVegetationSyncer>(true))
			{
				syncer.gameObject.SetActive(on);
			}
		}

		public void ToggleCliffs(bool on)
		{
			// Matches names case-insensitively on any mesh renderer in the scene, not only under
			// map tiles; deactivating the object also hides its children.
			foreach (MeshRenderer meshRenderer in FindObjectsOfType<MeshRenderer>(true))
			{
				if (meshRenderer.gameObject.name.ToLower().Contains("cliff"))
				{
					meshRenderer.gameObject.SetActive(on);
				}
			}
		}

		public void ToggleQuads(bool on)
		{
			foreach (MeshRenderer meshRenderer in FindObjectsOfType<MeshRenderer>(true))
			{
				if (meshRenderer.gameObject.name.ToLower().Contains("basicquad"))
				{
					meshRenderer.gameObject.SetActive(on);
				}
			}
		}

		public void ToggleOcean(bool on)
		{
			foreach (MeshRenderer meshRenderer in FindObjectsOfType<MeshRenderer>(true))
			{
				string objectName = meshRenderer.gameObject.name.ToLower();
				// Any name containing either substring matches, so every object named that way is
				// toggled along with the ocean.
				if (objectName.Contains("ocean") || objectName.Contains("water"))
				{
					meshRenderer.gameObject.SetActive(on);
				}
			}
		}

		public void CountGOsInclInactive()
		{
			int count = FindObjectsOfType<GameObject>(true).Length;
			UnityEngine.Debug.Log(StringExtensions.Bold(StringExtensions.Magenta(string.Format("GAMEOBJECT COUNT INCL INACTIVE {0}", count))));
		}

		public void CountGOs()
		{
			// Without the includeInactive flag only active objects are counted, so the gap to
			// CountGOsInclInactive is the number of inactive objects.
			int count = FindObjectsOfType<GameObject>().Length;
			UnityEngine.Debug.Log(StringExtensions.Bold(StringExtensions.Magenta(string.Format("GAMEOBJECT COUNT {0}", count))));
		}

		public void ReplaceOceanTilesWithOneLargeQuad()
		{
			foreach (LandscapeTile tile in MonoSingleton<MapController>.Instance.GetAllLandscapeTiles())
			{
				LandscapeTileSharedVisuals visuals = tile.GetComponent<LandscapeTileSharedVisuals>();
				// Tiles with no ocean quad assigned are skipped by Unity's object truth test.
				if (visuals.oceanQuad)
				{
					visuals.oceanQuad.SetActive(false);
				}
			}
			// The per-tile quads are not reactivated anywhere here, so the swap is one-way.
			oceanQuad.SetActive(true);
		}

		public void ReplaceCliffWithQuads()
		{
			foreach (MeshFilter meshFilter in FindObjectsOfType<MeshFilter>(true))
			{
				if (meshFilter.gameObject.name.ToLower().Contains("cliff"))
				{
					// Assigning sharedMesh changes only this filter's reference; the one quad mesh
					// is shared by all of them.
					meshFilter.sharedMesh = quad;
				}
			}
		}

		public void BatchGround()
		{
			// Keeps each filter with its renderer so the renderer can be disabled once its mesh is
			// taken.
			List<Tuple<MeshFilter, MeshRenderer>> parts = new List<Tuple<MeshFilter, MeshRenderer>>();
			foreach (LandscapeTile tile in MonoSingleton<MapController>.Instance.GetAllLandscapeTiles())
			{
				// GetComponentsInChildren includes the tile's own renderer and skips those on
				// inactive objects.
				foreach (MeshRenderer meshRenderer in tile.transform.GetComponentsInChildren<MeshRenderer>())
				{
					if (meshRenderer.sharedMaterial == groundMat)
					{
						parts.Add(new Tuple<MeshFilter, MeshRenderer>(meshRenderer.GetComponent<MeshFilter>(), meshRenderer));
					}
				}
			}
			CombineInstance[] combine = new CombineInstance[parts.Count];
			for (int i = 0; i < combine.Length; i++)
			{
				combine[i].mesh = parts[i].Item1.sharedMesh;
				// localToWorldMatrix bakes each part's world placement into the vertices, so the
				// combined object, created at the origin with no rotation or scale, draws them
				// where they were.
				combine[i].transform = parts[i].Item1.transform.localToWorldMatrix;
				// Only the renderer is disabled; the source objects and their other components
				// stay active.
				parts[i].Item2.enabled = false;
			}
			// With no matching parts this still creates a CombinedMesh object holding an empty
			// mesh.
			GameObject combined = new GameObject("CombinedMesh");
			Mesh mesh = new Mesh();
			// With default arguments CombineMeshes merges all parts into one submesh, matching the
			// single material set below.
			mesh.CombineMeshes(combine);
			combined.AddComponent<MeshRenderer>().sharedMaterial = groundMat;
			combined.AddComponent<MeshFilter>().sharedMesh = mesh;
		}

		public void BatchWater()
		{
			// Same steps as BatchGround, collecting renderers that use the water material.
			List<Tuple<MeshFilter, MeshRenderer>> parts = new List<Tuple<MeshFilter, MeshRenderer>>();
			foreach (LandscapeTile tile in MonoSingleton<MapController>.Instance.GetAllLandscapeTiles())
			{
				foreach (MeshRenderer meshRenderer in tile.transform.GetComponentsInChildren<MeshRenderer>())
				{
					if (meshRenderer.sharedMaterial == water)
					{
						parts.Add(new Tuple<MeshFilter, MeshRenderer>(meshRenderer.GetComponent<MeshFilter>(), meshRenderer));
					}
				}
			}
			CombineInstance[] combine = new CombineInstance[parts.Count];
			for (int i = 0; i < combine.Length; i++)
			{
				combine[i].mesh = parts[i].Item1.sharedMesh;
				combine[i].transform = parts[i].Item1.transform.localToWorldMatrix;
				parts[i].Item2.enabled = false;
			}
			GameObject combined = new GameObject("CombinedMesh");
			Mesh mesh = new Mesh();
			mesh.CombineMeshes(combine);
			combined.AddComponent<MeshRenderer>().sharedMaterial = water;
			combined.AddComponent<MeshFilter>().sharedMesh = mesh;
		}

		public void BatchWaterFloor()
		{
			// Same steps as BatchGround, collecting renderers that use the water floor material.
			List<Tuple<MeshFilter, MeshRenderer>> parts = new List<Tuple<MeshFilter, MeshRenderer>>();
			foreach (LandscapeTile tile in MonoSingleton<MapController>.Instance.GetAllLandscapeTiles())
			{
				foreach (MeshRenderer meshRenderer in tile.transform.GetComponentsInChildren<MeshRenderer>())
				{
					if (meshRenderer.sharedMaterial == waterFloor)
					{
						parts.Add(new Tuple<MeshFilter, MeshRenderer>(meshRenderer.GetComponent<MeshFilter>(), meshRenderer));
					}
				}
			}
			CombineInstance[] combine = new CombineInstance[parts.Count];
			for (int i = 0; i < combine.Length; i++)
			{
				combine[i].mesh = parts[i].Item1.sharedMesh;
				combine[i].transform = parts[i].Item1.transform.localToWorldMatrix;
				parts[i].Item2.enabled = false;
			}
			GameObject combined = new GameObject("CombinedMesh");
			Mesh mesh = new Mesh();
			mesh.CombineMeshes(combine);
			combined.AddComponent<MeshRenderer>().sharedMaterial = waterFloor;
			combined.AddComponent<MeshFilter>().sharedMesh = mesh;
		}

		public void BatchCliffs()
		{
			List<Tuple<MeshFilter, MeshRenderer>> parts = new List<Tuple<MeshFilter, MeshRenderer>>();
			foreach (LandscapeTile tile in MonoSingleton<MapController>.Instance.GetAllLandscapeTiles())
			{
				foreach (MeshRenderer meshRenderer in tile.transform.GetComponentsInChildren<MeshRenderer>())
				{
					if (meshRenderer.sharedMaterial == cliffMat)
					{
						parts.Add(new Tuple<MeshFilter, MeshRenderer>(meshRenderer.GetComponent<MeshFilter>(), meshRenderer));
					}
				}
			}
			// Splits parts into chunks of at most 500, each its own CombinedMesh object: 1,200
			// cliff parts give chunks 0–499, 500–999 and 1000–1199, so three objects; with no
			// parts the loop never runs and nothing is created.
			int batchSize = 500;
			for (int start = 0; start < parts.Count; start += batchSize)
			{
				List<CombineInstance> combine = new List<CombineInstance>();
				// Both bounds are needed so the last chunk stops at parts.Count instead of running
				// a full 500.
				for (int i = start; i < start + batchSize && i < parts.Count; i++)
				{
					CombineInstance instance = new CombineInstance
					{
						mesh = parts[i].Item1.sharedMesh,
						transform = parts[i].Item1.transform.localToWorldMatrix
					};
					parts[i].Item2.enabled = false;
					combine.Add(instance);
				}
				GameObject combined = new GameObject("CombinedMesh");
				Mesh mesh = new Mesh();
				mesh.CombineMeshes(combine.ToArray());
				combined.AddComponent<MeshRenderer>().sharedMaterial = cliffMat;
				combined.AddComponent<MeshFilter>().sharedMesh = mesh;
			}
		}

		public void CountMaterials()
		{
			Dictionary<Material, int> counts = new Dictionary<Material, int>();
			foreach (MeshRenderer meshRenderer in FindObjectsOfType<MeshRenderer>())
			{
				// sharedMaterial is the renderer's first material, so further material slots are
				// not counted; only active renderers are scanned.
				Material material = meshRenderer.sharedMaterial;
				if (!counts.ContainsKey(material))
				{
					// Seeds a new key with zero so the increment below has a value to add to.
					counts[material] = 0;
				}
				counts[material]++;
			}
			// Logs materials from most to least used.
			foreach (KeyValuePair<Material, int> pair in counts.OrderByDescending(kvp => kvp.Value))
			{
				UnityEngine.Debug.Log(string.Format("Count for: {0} = {1}", StringExtensions.Green(string.Format("{0}", pair.Key)), pair.Value));
			}
		}
	}
}
