/*
 * Holds one photo: its render texture, capture data, description, unique id, stamp placement
 * records and a timestamp string fixed at construction. The first constructor is for a fresh
 * capture; it records the current time and sets a default description. The second takes every
 * value from the caller and leaves Data unset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Photography.Stamps;
using UnityEngine;

namespace Photography
{
    public class PhotoItem
    {
        private string dateAndTime;

        public string Description;
        public CapturedImageData Data;

        public List<StampMetaData> StampMetaDatas;
        public string UID;
        public RenderTexture RawTexture { get; set; }
        public string DateAndTime => dateAndTime;

        public PhotoItem(RenderTexture texture)
        {
            RawTexture = texture;
            // Formatted with the current culture, so the stored text depends on the player's
            // locale settings.
            dateAndTime = GenerateDateTime();
            Description = "A nice photo of some things!";
        }

        public PhotoItem(RenderTexture texture, string dateAndTime, string description, List<StampMetaData> stampMetaDatas, string UID)
        {
            RawTexture = texture;
            this.dateAndTime = dateAndTime;
            Description = description;
            StampMetaDatas = stampMetaDatas;
            this.UID = UID;
        }

        private string GenerateDateTime()
        {
            var time = DateTime.Now;
            time = time.ToLocalTime();
            return time.ToString(CultureInfo.CurrentCulture);
        }


        private Texture2D ConvertToTexture2D(RenderTexture rawTexture)
        {
            // Makes the render texture active and reads its pixels into a new ARGB32 texture
            // without mipmaps. It then restores whichever render texture was active before.
            RenderTexture oldRt = RenderTexture.active;
            Texture2D output = new Texture2D(rawTexture.width, rawTexture.height, TextureFormat.ARGB32, false);
            RenderTexture.active = rawTexture;
            output.ReadPixels(new Rect(0, 0, rawTexture.width, rawTexture.height), 0, 0);
            output.Apply();
            RenderTexture.active = oldRt;
            return output;
        }
    }
}
