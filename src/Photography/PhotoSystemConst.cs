/*
 * Shared photo capture settings: a 1024-pixel default size, 8-bit-per-channel ARGB formats for
 * render and readback textures in sRGB, a 24-bit depth buffer, and no mip chain. Keeping them in
 * one place lets render and copy textures agree.
 */
using UnityEngine;

namespace Photography
{
    public static class PhotoSystemConst
    {
        public const int DefaultPhotoSize = 1024;
        
        public const RenderTextureFormat RenderTexFormat = RenderTextureFormat.ARGB32;
        public const RenderTextureReadWrite TextureReadWrite = RenderTextureReadWrite.sRGB;
        
        public const TextureFormat Texture2DFormat = TextureFormat.ARGB32;
        
        public const int RenderTextureDepth = 24;//New depth is 24
        public const bool TextureMipChain = false;
    }
}
