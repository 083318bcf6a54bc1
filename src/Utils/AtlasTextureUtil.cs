/*
 * Shrinks a texture by twice the padding and redraws it at its original size inside a border built
 * from its own edge pixels. ResizeTexture does the shrink on the GPU and CreateTexture makes the
 * magenta-filled canvas. PadTexture then copies the interior and stretches each outer row or
 * column across widening bands. The fields keep only the most recent textures, and CleanUpTextures
 * destroys those.
 */
using Framework;
using UnityEngine;

namespace Utils {
	public class AtlasTextureUtil {
		Texture2D texture;

		Texture2D resizedTexture;
		Texture2D resizedTextureWithPadding;

		RenderTexture renderTexture;

		/// <summary>
		/// Sets each pixel to colour and also stores the result in the texture field, replacing
		/// what ResizeTexture last put there.
		/// </summary>
		Texture2D CreateTexture(int width, int height, Color colour, FilterMode filterMode) {
			Texture2D texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
			texture.filterMode = filterMode;

			this.texture = texture;
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					this.texture.SetPixel(x, y, colour);
				}
			}
			this.texture.Apply();
			return this.texture;
		}

		public Texture2D ResizeTexture(Texture2D toResize, int width, int height, FilterMode mode) {

			renderTexture = new RenderTexture(width, height, 24);
			// ReadPixels reads from RenderTexture.active, so the target is switched here and the
			// previous one is restored afterwards.
			RenderTexture curRenderTexture = RenderTexture.active;
			RenderTexture.active = renderTexture;
			renderTexture.filterMode = FilterMode.Point;

			Graphics.Blit(toResize, renderTexture);
			texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
			texture.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
			texture.filterMode = mode;

			texture.Apply();

			RenderTexture.active = curRenderTexture;
			// Release frees the GPU memory only; CleanUpTextures destroys the object itself.
			renderTexture.Release();

			return texture;
		}

		public Texture2D PadTexture(Texture2D original, int padding) {
			int width = original.width;
			int height = original.height;
			// For example, 68x68 with padding 2 gives a 64x64 interior.
			int newWidth = width - padding * 2;
			int newHeight = height - padding * 2;
			FilterMode filterMode = original.filterMode;

			resizedTexture = ResizeTexture(original, newWidth, newHeight, filterMode);
			// Clamp makes out-of-range reads repeat the edge pixel. The rounding below can produce
			// column 64 of a 64-wide texture.
			resizedTexture.wrapMode = TextureWrapMode.Clamp;

			resizedTextureWithPadding = CreateTexture(width, height, Color.magenta, filterMode);

			// Copy over existing pixels
			for (int y = padding; y < height - padding; y++) {
				for (int x = padding; x < width - padding; x++) {
					resizedTextureWithPadding.SetPixel(x, y, resizedTexture.GetPixel(x - padding, y - padding));
				}
			}

			// Extend higher padding
			int curPadding = padding;
			for (int y = height - padding; y < height; y++) {
				int range = width + 1 - curPadding;
				for (int x = curPadding; x < range; x++) {
					// Normalise position
					int ny = Mathf.RoundToInt(((x - curPadding) / (float)(width - curPadding * 2)) * resizedTexture.width);
					// Reads the top row.
					Color colour = resizedTexture.GetPixel(ny, resizedTexture.height - 1);
					resizedTextureWithPadding.SetPixel(x, y, colour);
				}
				// Moving outward, each row starts one pixel further left, so the band widens into
				// a trapezoid toward the corners.
				curPadding--;
			}

			// Extend lower padding
			curPadding = 0;
			for (int y = 0; y < padding; y++) {
				int range = width - curPadding;
				for (int x = curPadding; x < range; x++) {
					// Normalise position
					int ny = Mathf.RoundToInt((x - curPadding) / (float)(width - curPadding * 2) * resizedTexture.width);
					Color colour = resizedTexture.GetPixel(ny, 0);

					resizedTextureWithPadding.SetPixel(x, y, colour);
				}
				// The lower band is full width at y = 0 and narrows toward the interior.
				curPadding++;
			}

			// Extend left padding
			curPadding = 0;
			for (int x = 0; x < padding; x++) {
				int range = height - curPadding;
				for (int y = curPadding; y < range; y++) {
					// Normalise position
					int ny = Mathf.RoundToInt((y - curPadding) / (float)(height - curPadding * 2) * resizedTexture.height);
					Color colour = resizedTexture.GetPixel(0, ny);

					resizedTextureWithPadding.SetPixel(x, y, colour);
				}
				curPadding++;
			}

			// Extend right padding
			curPadding = padding;
			for (int x = width - padding; x < width; x++) {
				int range = height + 1 - curPadding;
				for (int y = curPadding; y < range; y++) {
					// Normalise position
					int ny = Mathf.RoundToInt((y - curPadding) / (float)(height - curPadding * 2) * resizedTexture.height);
					// Reads the rightmost column.
					Color colour = resizedTexture.GetPixel(resizedTexture.width - 1, ny);
					resizedTextureWithPadding.SetPixel(x, y, colour);
				}
				curPadding--;
			}

			// A single Apply uploads all the SetPixel writes above.
			resizedTextureWithPadding.Apply();

			return resizedTextureWithPadding;
		}

		/// <summary>
		/// The texture returned by PadTexture is one of these fields, so callers must finish with
		/// it first.
		/// </summary>
		public void CleanUpTextures() {
			if (texture != null)
				texture.SmartDestroy();
			if (resizedTextureWithPadding != null)
				resizedTextureWithPadding.SmartDestroy();
			if (resizedTexture != null)
				resizedTexture.SmartDestroy();
			if (renderTexture != null)
				renderTexture.SmartDestroy();
		}
	}
}
