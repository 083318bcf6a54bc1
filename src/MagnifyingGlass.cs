/*
 * Each frame, divides the object's position by the screen size, flips y, and passes the result to
 * the material's _GlassPos. For example, (480, 270) on 1920×1080 gives (0.25, 0.75).
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MagnifyingGlass : MonoBehaviour
{
	[SerializeField]
	private Image grabImage;

	private static readonly int GlassPos = Shader.PropertyToID("_GlassPos");
	private Material _glassMat;

	private void Start()
	{
		_glassMat = grabImage.material;
	}

	private void Update()
	{
		Vector2 pos = transform.position;
		pos /= new Vector2(Screen.width, Screen.height);
		pos.y = 1f - pos.y;
		
		_glassMat.SetVector(GlassPos, pos);
	}
}
