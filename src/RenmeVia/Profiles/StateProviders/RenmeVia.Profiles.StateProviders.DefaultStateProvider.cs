/*
 * StateProvider asset that builds default ProfileState from platform capabilities and reads live
 * state from the GameManager singleton. NotifyStateChanged re-reads the live state and passes it
 * to the base's OnStateChanged, so callers invoke it after changing GameManager's state.
 */
using BitCode;
using BitCode.Profiles;
using Global;
using Model.State;
using UnityEngine;

namespace RenmeVia.Profiles.StateProviders
{
	[CreateAssetMenu(menuName = "RenmeVia/Profiles/Default State Provider")]
	public class DefaultStateProvider : StateProvider<ProfileState>
	{
		protected override ProfileState CreateForDefaults(PlatformCapabilities defaultCapabilities, RuntimePlatform platform)
		{
			return ProfileState.GetForDefaults(defaultCapabilities);
		}

		protected override ProfileState GetRuntimeState()
		{
			return Singleton<GameManager>.Instance.State;
		}

		/// <summary>
		/// Reads GameManager's state at call time, so the singleton must exist when this runs.
		/// </summary>
		public void NotifyStateChanged()
		{
			OnStateChanged(GetRuntimeState());
		}
	}
}
