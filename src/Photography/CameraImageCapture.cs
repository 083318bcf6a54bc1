/*
 * Takes a photo by pointing the main camera at a 1024x1024 render texture with a narrowed
 * orthographic size, rendering once, and asking an attached Detector what the frame holds. The
 * camera's previous target and size are restored straight after the render. A dirty flag then
 * makes LateUpdate send the restored camera values to ShaderHelper, replacing the photo-specific
 * values sent before rendering.
 */
using UnityEngine;
using Utils;
using View.Effects;

namespace Photography
{
	public class CameraImageCapture : MonoBehaviour
	{
		private bool isDirty;
		private Camera mainCam;

		private RenderTexture captureImageTexture;
		private float defaultOrthographicSize = 0.7222222f;

		Detector detector;

		void Start()
		{
			mainCam = Camera.main;
			captureImageTexture = new RenderTexture(1024, 1024, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);

			detector = gameObject.AddComponent<Detector>();
		}

		/**
		 * Simulates the camera views capture state, capturing the data we're interested in
		 * before returning the cameras views capture state
		 * 
		 */
		public CapturedImageData CaptureImageData()
		{
			var imageData = new CapturedImageData();

			if (mainCam != null)
			{
				var prevTexture = mainCam.targetTexture;
				var prevCamSize = mainCam.orthographicSize;


				mainCam.targetTexture = captureImageTexture;
				// Scales the current size rather than setting it; for example, a size of 10
				// becomes about 7.22 for the shot.
				mainCam.orthographicSize *= defaultOrthographicSize;

				// Runs before Render so the shader state matches the narrowed view while the photo
				// is drawn.
				ShaderHelper.Instance.UpdateCameraForPhoto(mainCam.pixelWidth, mainCam.pixelHeight, mainCam.orthographicSize, mainCam.fieldOfView);

				mainCam.Render();
				imageData = detector.FindContentOfFrameCapture(mainCam);

				mainCam.targetTexture = prevTexture;
				mainCam.orthographicSize = prevCamSize;
				isDirty = true;
			}
			else
			{
				Debug.LogError("[CameraImageCapture] Unable to capture image, Camera.main was null");
			}

			// RenderTex is set even when no camera was found, so callers still get the texture,
			// with every other field left unset.
			imageData.RenderTex = captureImageTexture;
			return imageData;
		}

		void LateUpdate()
		{
			if (!isDirty)
			{
				return;
			}

			ShaderHelper.Instance.UpdateCameraForPhoto(mainCam.pixelWidth, mainCam.pixelHeight, mainCam.orthographicSize, mainCam.fieldOfView);

			isDirty = false;

		}
	}
}
