/*
 * UI animation hook, invoked with pointer event data when the pointer enters.
 */
using UnityEngine.EventSystems;

namespace Utils.UiAnimation.Interfaces
{
	public interface IOnPointerEnter
	{
		void OnPointerEnter(PointerEventData eventData);
	}
}
