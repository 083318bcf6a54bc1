/*
 * Collects every EffectSpawner on this GameObject in Start, keyed by its EffectType, and returns
 * the matching shared spawner on request. Spawn throws for an unregistered type, and two spawners
 * with the same type make Dictionary.Add throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using UnityEngine;

namespace View.Effects
{
	public class EffectHandler : MonoSingleton<EffectHandler>
	{
		private void Start()
		{
			var spawners = GetComponents<EffectSpawner>();
			foreach (var spawner in spawners)
			{
				Lookup.Add(spawner.EffectType, spawner);
			}
		}

		private Dictionary<EffectType, EffectSpawner> Lookup = new Dictionary<EffectType, EffectSpawner>();
		public EffectSpawner Spawn(EffectType type)
		{
			if (Lookup.TryGetValue(type, out var handler))
			{
				return handler;
			}
			throw new Exception($"Effect component not found in {name} children for effectType: {type}");
		}
	}
}
