/*
 * Holds state for a river flow map: shader IDs for the flow texture and its scale-offset, an edge
 * flow amount from 0 to 1, a path node grid, coroutine, stopwatch and texture.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Utils;

namespace Lib.FluidSim
{
	public class RiverFlowPathfinder : MonoSingleton<RiverFlowPathfinder>
	{
		private static readonly int FlowMap = Shader.PropertyToID("_FlowMap");

		private static readonly int FlowMapSt = Shader.PropertyToID("_FlowMap_ST");

		[SerializeField]
		[Range(0f, 1f)]
		private float flowOnEdges;

		private Utils.AStar.PathNode[,] _pathNodes;

		private System.Collections.IEnumerator _flowMapCoroutine;

		private System.Diagnostics.Stopwatch _stopwatch;

		private Texture2D _flowMap;
	}
}
