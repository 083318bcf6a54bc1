/*
 * Each time the object is enabled, it shows the tier-two sprite if the research center has been
 * placed. Otherwise, including when the controller, game state or placed-buildings list is
 * missing, it shows tier one.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class ExcavatorIcon : MonoBehaviour
{
	[SerializeField] private Image icon;
	[SerializeField] private Sprite spriteTier1;
	[SerializeField] private Sprite spriteTier2;

	private void OnEnable()
	{
		icon.sprite = MonoSingleton<Controller.GameController>.Instance && MonoSingleton<Controller.GameController>.Instance.GameState != null &&
		              MonoSingleton<Controller.GameController>.Instance.GameState.specialBuildingsPlaced != null &&
		              MonoSingleton<Controller.GameController>.Instance.GameState.hasResearchCenterBeenPlaced
			? spriteTier2
			: spriteTier1;
	}
}
