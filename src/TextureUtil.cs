/*
 * Texture helpers built on CPU pixel writes and a GPU blit. CreateTexture fills a solid colour,
 * CopyTexture duplicates pixel data, and ResizeTexture scales through a temporary RenderTexture.
 * PadTexture uses these to shrink an image inside its own size and fill the border from the
 * image's edges.
 */
using UnityEngine;

public static class TextureUtil
{
    public static Texture2D CreateTexture(int width, int height, Color colour, FilterMode filterMode)
    {
        Texture2D pixel = new Texture2D(width, height, TextureFormat.RGBA32, false)
        {
            filterMode = filterMode
        };

        // Each pixel is written separately and Apply uploads them once, so a 4 by 2 texture takes
        // eight writes before one upload.
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                pixel.SetPixel(x, y, colour);

        pixel.Apply();
        return pixel;
    }

    public static Texture2D CopyTexture(Texture2D toCopy)
    {
        Texture2D copy = new Texture2D(toCopy.width, toCopy.height);
        // Only pixel data carries over into a texture made with the default constructor, and
        // GetPixels needs a readable source.
        copy.SetPixels(toCopy.GetPixels());
        copy.Apply();
        return copy;
    }

    public static Texture2D ResizeTexture(Texture2D toResize, int width, int height, FilterMode mode)
    {
        RenderTexture rt = new RenderTexture(width, height, 24);
        // The active target is saved and restored around the blit because ReadPixels reads from
        // whichever RenderTexture is active.
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = rt;
        rt.filterMode = FilterMode.Point;
        Graphics.Blit(toResize, rt);

        Texture2D texture2D = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture2D.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        RenderTexture.active = previous;
        // Release frees the GPU memory and Destroy removes the object; the requested filter mode
        // applies only to the returned texture.
        rt.Release();
        Object.Destroy(rt);
        texture2D.filterMode = mode;
        texture2D.Apply();

        return texture2D;
    }
    

    /**
     * Pads a texture with 3D-plane-like space
     */
    public static Texture2D PadTexture(Texture2D original, int padding)
    {
        int oWidth = original.width;
        int oHeight = original.height;
        // The inner image is the original shrunk by padding on every side, e.g. 64 wide with
        // padding 4 gives 56; padding must leave this positive.
        int tWidth = oWidth - padding * 2;
        int tHeight = oHeight - padding * 2;
        FilterMode filter = original.filterMode;

        Color extrap = ResizeTexture(original, 1, 1, filter).GetPixel(0, 0);
        Texture2D trimmedOriginal = ResizeTexture(original, tWidth, tHeight, filter);
        // Clamp makes the out-of-range reads below, at row height and column width, return the
        // last row or column.
        trimmedOriginal.wrapMode = TextureWrapMode.Clamp;
        
        // Magenta shows any pixel the loops below leave unwritten.
        Texture2D paddedTexture = CreateTexture(oWidth, oHeight, Color.magenta, filter);

        // copy original pixels
        for (int y = padding; y < oHeight - padding; y++)
        {
            for (int x = padding; x < oWidth - padding; x++)
            {
                paddedTexture.SetPixel(x, y, trimmedOriginal.GetPixel(x - padding, y - padding));
            }
        }

        // top padding with extrapolation
        int p = padding;
        // Top band: p drops by one per row, so rows widen outward. For example, 64 wide with
        // padding 4 spans x 4 to 60 on its first row, and sampX maps that onto 0 to 56.
        for (int y = oHeight - padding; y < oHeight; y++)
        {
            int limit = oWidth + 1 - p;
            for (int x = p; x < limit; x++)
            {
                int sampX = Mathf.RoundToInt((float)(x - p) / (float)(oWidth - p * 2) * trimmedOriginal.width);
                Color c = trimmedOriginal.GetPixel(sampX, trimmedOriginal.height);
                paddedTexture.SetPixel(x, y, c);
            }
            
            p--;
        }

        // bottom padding
        p = 0;
        // Bottom band runs the other way: the outermost row y = 0 is full width, and each row
        // inward is one pixel narrower at each end. The left and right bands mirror this in
        // columns.
        for (int y = 0; y < padding; y++)
        {
            int limit = oWidth - p;
            for (int x = p; x < limit; x++)
            {
                int sampX = Mathf.RoundToInt((float)(x - p) / (float)(oWidth - p * 2) * trimmedOriginal.width);
                Color c = trimmedOriginal.GetPixel(sampX, 0);
                paddedTexture.SetPixel(x, y, c);
            }
            p++;
        }

        // left padding
        p = 0;
        for (int x = 0; x < padding; x++)
        {
            int limit = oHeight - p;
            for (int y = p; y < limit; y++)
            {
                int sampY = Mathf.RoundToInt((float)(y - p) / (float)(oHeight - p * 2) * trimmedOriginal.height);
                Color c = trimmedOriginal.GetPixel(0, sampY);
                paddedTexture.SetPixel(x, y, c);
            }
            p++;
        }

        // right padding
        p = padding;
        for (int x = oWidth - padding; x < oWidth; x++)
        {
            int limit = oHeight + 1 - p; 
            for (int y = p; y < limit; y++)
            {
                int sampY = Mathf.RoundToInt((float)(y - p) / (float)(oHeight - p * 2) * trimmedOriginal.height);
                Color c = trimmedOriginal.GetPixel(trimmedOriginal.width, sampY);
                paddedTexture.SetPixel(x, y, c);
            }
            p--;
        }
        
        // One upload after all the SetPixel writes, as in CreateTexture.
        paddedTexture.Apply();
        return paddedTexture;
    }
}
