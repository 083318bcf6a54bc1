/*
 * Moves the selector to the target's height over 0.2 seconds while its x-scale regrows from half
 * to full over 0.25 seconds.
 */
using DG.Tweening;
using RenmeVia;
using UnityEngine;

public class MainMenuSelector : MonoBehaviour
{
	public void Select(Transform t)
	{
		transform.localScale = new Vector3(0.5f, 1, 1);
		transform.DOMoveY(t.position.y, 0.2f)
			.SetEase(Ease.OutExpo);

		
		transform.DOScaleX(1f, 0.25f)
			.SetEase(Ease.OutQuad);
	}
}
