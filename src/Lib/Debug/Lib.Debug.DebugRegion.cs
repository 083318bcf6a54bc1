/*
 * On Awake, after base singleton setup, has the Atlas singleton assign all types, then bake its
 * atlas for the inspector-set region.
 */
using System.Runtime.CompilerServices;
using Controller.Map;
using Model;
using UnityEngine;
using Utils;
using View;
using View.Tiles.New.Landscape;

namespace Lib.Debug
{
	public class DebugRegion : MonoSingleton<DebugRegion>
	{
		public override void Awake()
		{
			base.Awake();
			MonoSingleton<Atlas>.Instance.AssignAllTypes();
			MonoSingleton<Atlas>.Instance.BakeAtlas(MonoSingleton<DebugRegion>.Instance.region, false);
		}

		public Region region;
	}
}
