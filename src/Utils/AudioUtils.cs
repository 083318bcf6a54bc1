/*
 * Converts a linear slider value to decibels, for example 0.1 gives -20.
 */
using UnityEngine;

namespace Utils {
	public static class AudioUtils {
		public static float SliderToMixer(float sliderValue) {
			return Mathf.Log10(sliderValue) * 20;
		}
	}
}
