/*
 * Implementers provide a LateStart method as an extra startup step.
 */
using UnityEngine;

namespace Utils.MonoBehaviourMethodExtensions
{
	public interface ILateStart
	{
		void LateStart();
	}
}
