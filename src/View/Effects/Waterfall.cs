/*
 * Switches a tile-edge visual between four states by toggling three child objects: rocks only,
 * rocks with the waterfall and its effects, the solid wall only, or nothing with the root
 * deactivated. Each Enable method also activates the root, so it works after DisableAll. Both
 * query methods use activeInHierarchy, so they return false when a parent is inactive.
 */
using Config;
using Controller;
using Controller.Map;
using DG.Tweening;
using Framework;
using Model;
using Shapes;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;

namespace View.Effects
{
	public class Waterfall : MonoBehaviour
	{
		[SerializeField] private GameObject rocks;
		[SerializeField] private GameObject solidWall;
		[SerializeField] private GameObject waterfallAndEffects;


		public void EnableRocks()
		{ 
			gameObject.SetActive(true);
			rocks.SetActive(true);
			waterfallAndEffects.SetActive(false);
			solidWall.SetActive(false); 
		}
		
		public void EnableWaterfall()
		{
			gameObject.SetActive(true);
			
			rocks.SetActive(true);
			waterfallAndEffects.SetActive(true);
			solidWall.SetActive(false);
		}
    
		public void EnableSolidWall(GameplayTile viewTile)
		{
			gameObject.SetActive(true);
			
			solidWall.SetActive(true);
			waterfallAndEffects.SetActive(false);
			rocks.SetActive(false);
		}

		public void DisableAll()
		{
			gameObject.SetActive(false);
			
			rocks.SetActive(false);
			solidWall.SetActive(false);
			waterfallAndEffects.SetActive(false);
		}

		public bool IsEnabled() => gameObject.activeInHierarchy;

		public bool IsWaterfallActive() => waterfallAndEffects.activeInHierarchy;
	}
}
