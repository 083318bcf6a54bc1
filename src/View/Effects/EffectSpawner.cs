/*
 * Base for effects configured by chaining: callers set sources, destinations and a completion
 * callback on the spawner from EffectHandler, then call Play. The values are stored on the shared
 * component, so they carry over to the next use unless replaced.
 */
using System;
using UnityEngine;

namespace View.Effects
{
	public abstract class EffectSpawner : MonoBehaviour
	{
		public abstract EffectType EffectType { get; }

		public abstract void Play();

		[HideInInspector] public Vector3[] sources;
		[HideInInspector] public Vector3[] destinations;
		/// <summary>
		/// Invoked once Play has sent every flight.
		/// </summary>
		[HideInInspector] public Action callback;

		public virtual EffectSpawner AddSources(Vector3[] _sources)
		{
			sources = _sources;
			return this;
		}

		public virtual EffectSpawner AddDestinations(Vector3[] _destinations)
		{
			destinations = _destinations;
			return this;
		}

		public virtual EffectSpawner OnComplete(Action _callback)
		{
			callback = _callback;
			return this;
		}

		/// <summary>
		/// Returns an empty string when valid. Sources are checked first, so when both arrays are
		/// missing only the sources message comes back.
		/// </summary>
		public string Validate()
		{
			var type = EffectType;
			if (sources == null || sources.Length == 0)
			{
				return "Requires start positions";
			}
			else if (destinations == null || destinations.Length == 0)
			{
				return "Requires end positions";
			}

			return "";
		}

	}
}
