/*
 * Abstract base for the conditions that gate a building button. Subclasses report progress as a
 * fraction, remaining and required counts, hover text and an optional icon. They may override
 * StartTracking and StopTracking to begin and end counting.
 */
using System;
using Framework;
using Model;
using Model.State;
using UnityEngine;
using Utils;

namespace Data.BuildingButtonUnlockConditions
{
	[Serializable]
	public abstract class BuildingButtonUnlockCondition
	{
		[SerializeField]
		public Model.Type type;

		[SerializeField]
		public bool haveToReUnlockEveryLevel;

		public abstract float GetProgress();

		public abstract float GetProgress(GameState gameState);

		public abstract int GetProgressRemaining();

		public abstract int GetProgressRequired();

		public virtual string GetUnlockHoverText()
		{
			// The key is built from the runtime subclass name, e.g.
			// Ui.UnlockCondition.TypeCountUnlockCondition, so each subclass gets its own text.
			return "Ui.UnlockCondition." + GetType().Name;
		}

		public virtual Sprite GetIconForCondition()
		{
			return null;
		}

		public virtual void StartTracking()
		{
		}

		public virtual void StopTracking()
		{
		}

		public virtual bool AppendPercentage()
		{
			return false;
		}
	}
}
