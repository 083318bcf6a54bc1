/*
 * Grows the object along the curve towards a randomly chosen uniform end scale over _scaleTime,
 * then removes the component. ForceScale instead jumps straight to the curve's end value and
 * removes it.
 */
using System.Collections;
using UnityEngine;
using Framework;

public class ScaleOnStart : MonoBehaviour
{
	[SerializeField]
	private AnimationCurve _curve;
	[SerializeField]
	private float _scaleTime = 0.25f;
	[SerializeField]
	private FloatRange _endScale = new FloatRange(2.5f, 3f);

	public void ForceScale()
	{
		Vector3 growScale = Vector3.one * _endScale.ChooseRandom();
		transform.localScale = growScale * _curve.Evaluate(1.0f);
		Destroy(this);
	}

	private IEnumerator Start()
	{
		Vector3 growScale = Vector3.one * _endScale.ChooseRandom();

		float t = 0f;
		// The loop exits before t reaches _scaleTime, so the last scale applied uses a progress
		// just under 1, not exactly curve(1).
		while (t < _scaleTime)
		{
				float progress = t / _scaleTime;
				transform.localScale = growScale * _curve.Evaluate(progress);
				t += Time.deltaTime;
				yield return null;
		}
		yield return null;
		
		Destroy(this);
	}
}
