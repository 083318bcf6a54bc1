/*
 * A saved Unity Resolution together with its index in a resolution list.
 */
using UnityEngine;

namespace Settings
{
	public struct ResolutionSettingSave
	{
		public Resolution SaveResolution;
		public int SaveResolutionIndex;
	}
}
