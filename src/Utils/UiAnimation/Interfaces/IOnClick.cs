/*
 * UI animation hook, invoked with pointer event data on a click.
 */
using UnityEngine.EventSystems;

namespace Utils.UiAnimation.Interfaces
{
	public interface IOnClick
	{
		void OnClick(PointerEventData eventData);
	}
}
