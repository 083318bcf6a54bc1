/*
 * Plays the leaf effect by asking ResourceTornadoHandler to send resources from each source to
 * each destination, passing 0f as the third argument. It invokes the callback once all sends have
 * started, and throws when validation fails.
 */
using System;
using UnityEngine;
using Utils;
using View.Handlers;

namespace View.Effects
{
	[DisallowMultipleComponent]	
	public class LeafEffectSpawner : EffectSpawner
	{
		public override EffectType EffectType => EffectType.Leaf;

		public override void Play()
		{
			var validateException = Validate();
			if (string.IsNullOrEmpty(validateException))
			{
				Debug.Log("play leaf effect");
				foreach (var source in sources)
				{
					foreach (var destination in destinations)
					{
						ResourceTornadoHandler.Instance.SendResourcesFromAtoB(source, destination, 0f);
					}
				}
				callback?.Invoke();
			}
			else
			{
				throw new Exception("Failed to play leaf effect: " + validateException);
			}
		}
	}
}
