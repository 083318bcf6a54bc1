/*
 * Plays the dirt effect by launching one pooled particle projectile for each source–destination
 * pair. The pool, created in Start, parents its instances under this object. Each projectile is
 * aimed at its destination and pitched up, and its start speed comes from a trajectory
 * calculation. It goes back to the pool after a fixed five seconds. The completion callback runs
 * as soon as all launches are made, not when they land.
 */
using System;
using System.Collections;
using BitCode.Pooling;
using Utils;
using UnityEngine;

namespace View.Effects
{
	[DisallowMultipleComponent]
	public class DirtEffectSpawner : EffectSpawner
	{
		public override EffectType EffectType => EffectType.Dirt;

		[SerializeField] private FlyingObject prefab;

		private AutoComponentPrefabPool<FlyingObject> pool;

		public void Start()
		{
			pool = new AutoComponentPrefabPool<FlyingObject>(prefab, go => { go.transform.SetParent(this.transform); });
		}

		public override void Play()
		{
			var validateException = Validate();
			if (string.IsNullOrEmpty(validateException))
			{
				Debug.Log("play dirt effect");

				foreach (var source in sources)
				{
					foreach (var destination in destinations)
					{
						_SpawnSingle(source, destination);
					}
				}
				callback?.Invoke();
			}
			else
			{
				// A failed validation throws instead of playing partially.
				throw new Exception("Failed to play dirt effect: " + validateException);
			}
		}

		private void _SpawnSingle(Vector3 start, Vector3 end)
		{
			var flyingObj = pool.Get();
			
			flyingObj.transformCache.position = start;
			flyingObj.transformCache.LookAt(end, Vector3.up);
			var angles = flyingObj.transformCache.localRotation.eulerAngles;
			// LookAt faces the target, and subtracting this angle from the X euler angle pitches
			// the emitter upward. The same angle is given to VelocityFor so the speed matches the
			// launch angle.
			var inAngle = 60f;
			flyingObj.transformCache.rotation = Quaternion.Euler(angles - new Vector3(inAngle, 0, 0));

			var minimumYVelocity = TrajectoryUtil.VelocityFor(start, end, inAngle);

			var main = flyingObj.particles.main;
			main.startSpeed = new ParticleSystem.MinMaxCurve(minimumYVelocity);

			flyingObj.particles.Emit(1);
			
			StartCoroutine(DelayedReturn(flyingObj));
		}

		private IEnumerator DelayedReturn(FlyingObject flyingObj)
		{
			// The wait is fixed at five seconds whatever the flight distance.
			yield return new WaitForSeconds(5);
			pool.Return(flyingObj);
		}
	}
}
