/*
 * Achievement backend contract: Init and Update, then boolean-returning calls to complete an
 * Achievement or read its state.
 */
using External;
using UnityEngine;

namespace External
{
	public interface IAchievementPlatform
	{
		public void Init();

		public void Update();

		public bool CompleteAchievement(Achievement achievement);

		public bool GetAchievementState(Achievement achievement);
	}
}
