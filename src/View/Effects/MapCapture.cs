/*
 * Renders the whole map from a temporary orthographic copy of the main camera into a greyscale
 * texture, and pairs that image with a copy of every map tile's type. Capture hides the airship
 * and renders once from the clone. It converts the result through greyscaleMaterial into an R8
 * texture, reads it back to the CPU, and then shows the airship again. Texture2DWithTypeArray
 * holds the texture, a sprite and the type array, and converts to and from a compressed base64
 * JSON string or saved mission image data. CaptureAndSave stores a capture as the current
 * mission's image.
 */
using Config;
using Controller;
using Controller.Map;
using Framework;
using Global;
using Model;
using Model.State;
using UnityEngine;
using UnityEngine.Rendering;
using Utils;
using View.Buildings.Tier3;

namespace View.Effects
{
    public class MapCapture : MonoSingleton<MapCapture>
    {
        public Color clearColour;
        public Material greyscaleMaterial;
        public int RenderTextureWidth = 2048;

        private Type[] _types;

        public Texture2DWithTypeArray Capture()
        {
            // The airship is hidden so it is left out of the render.
            if (Airship.Instance)
                Airship.Instance.gameObject.SetActive(false);
            
            var renderTexture = new RenderTexture(RenderTextureWidth, RenderTextureWidth, 24, RenderTextureFormat.Default);
            var camera = Camera.main;
            // The clone keeps its world pose under the same parent and starts with all of the main
            // camera's settings.
            var tempCamera = Instantiate(camera, camera.transform.parent, true);
            
            tempCamera.transform.DestroyChildren(); // to dispose of baked piles
            
            // The clone looks down at 45 degrees and is turned 45 degrees around Y, centred on the
            // map centre at ground height, then moved back 80 units along its view direction.
            tempCamera.transform.rotation = Quaternion.Euler(45, 45, 0);
            tempCamera.transform.position = new Vector3(GameConstants.MapSize * 0.5f, 0, GameConstants.MapSize * 0.5f);
            tempCamera.transform.position -= tempCamera.transform.forward * 80; // actual z
            
            tempCamera.orthographic = true;
            tempCamera.orthographicSize = 46;
            tempCamera.farClipPlane = 120;
            
            tempCamera.targetTexture = renderTexture;
            tempCamera.backgroundColor = clearColour;

            var cameraEffect = tempCamera.GetComponent<WeatherPostEffect>();
            // The weather post effect is turned off on the clone only, so the main camera keeps
            // it.
            if (cameraEffect)
                cameraEffect.enabled = false;
            
            tempCamera.Render();
            // The clone is destroyed right after its single render.
            tempCamera.gameObject.SmartDestroy();
            
            var greyscaleTexture = new RenderTexture(RenderTextureWidth,RenderTextureWidth, 0, RenderTextureFormat.R8);
            // The blit through greyscaleMaterial writes into a single-channel R8 target.
            Graphics.Blit(renderTexture, greyscaleTexture, greyscaleMaterial);
            var texture = new Texture2D(RenderTextureWidth, RenderTextureWidth, TextureFormat.R8, true, true);

            // ReadPixels reads from the active render texture, so the greyscale target is made
            // active and the previous one is restored afterwards.
            var previousRenderTexture = RenderTexture.active;
            RenderTexture.active = greyscaleTexture;
            texture.ReadPixels(new Rect(0, 0, RenderTextureWidth, RenderTextureWidth), 0, 0);
            // Apply uploads the read pixels and rebuilds the mipmaps that were requested when the
            // texture was created.
            texture.Apply();
            RenderTexture.active = previousRenderTexture;

            // Only the GPU memory of the two render targets is released here, and the Texture2D is
            // what gets returned.
            renderTexture.Release();
            greyscaleTexture.Release();
            
            if (Airship.Instance)
                Airship.Instance.gameObject.SetActive(true);
            
            return new Texture2DWithTypeArray(texture);
        }

        public void CaptureAndSave()
        {
            var capture = Capture();
            CampaignStateManager.Instance.PlayerProfileState.seedbankState.AddNewMissionImage(GameController.Instance.GameState.missionKey, capture.Texture2D, capture.Types, true);
        }
    }

    /// <summary>
    /// A map image together with the tile type at each map cell, indexed as x times MapSize plus y.
    /// </summary>
    public struct Texture2DWithTypeArray
    {
        public Texture2D Texture2D;
        public Sprite Sprite;
        public Type[] Types;

        public Texture2DWithTypeArray(Texture2D texture2D)
        {
            // A struct constructor must assign every field before it calls an instance method, so
            // the struct is cleared first.
            this = default(Texture2DWithTypeArray);
            Texture2D = texture2D;
            Sprite = Sprite.Create(Texture2D, new Rect(0.0f, 0.0f, Texture2D.width, Texture2D.height), new Vector2(0.5f, 0.5f));
            CreateTypeArray();
        }

        private void CreateTypeArray()
        {
            // The array has MapSize squared entries, and entries are copied for as many cells as
            // the map state holds.
            Types = new Type[GameConstants.MapSize * GameConstants.MapSize];

            for (int i = 0; i < MapController.Instance.MapState.map.Length; i++)
            {
                var tile = MapController.Instance.MapState.map[i];
                Types[i] = tile.type;
            }
        }

        public Type GetTypeAt(Vector2Int v)
        {
            if (Types == null)
                return Type.None;
            
            // Both a missing array and an out-of-range cell return Type.None.
            if (v.x < 0 || v.x >= GameConstants.MapSize || v.y < 0 || v.y >= GameConstants.MapSize)
                return Type.None;

            // For example, if MapSize were 10, cell (2,5) would read index 25.
            return Types[v.x * GameConstants.MapSize + v.y];
        }
        
        /// <summary>
        /// The texture's width is stored as the size, so the image is treated as square. The raw
        /// bytes are base64 encoded, the whole record is serialised to JSON, and the JSON is
        /// compressed to base64.
        /// </summary>
        public static string ToStringAsset(Texture2DWithTypeArray input)
        {
            var data = new SeedbankState.MissionImageData
            {
                types = input.Types,
                textureSize = input.Texture2D.width,
                textureFormat = input.Texture2D.format,
                base64EncodedString = System.Convert.ToBase64String(input.Texture2D.GetRawTextureData())
            };
            return StringCompressor.CompressToBase64(JsonUtility.ToJson(data));
        }

        /// <summary>
        /// This reverses ToStringAsset. The raw bytes must match the stored size and format for
        /// LoadRawTextureData.
        /// </summary>
        public static Texture2DWithTypeArray FromStringAsset(string input)
        {
            var output = new Texture2DWithTypeArray();

            var json = StringCompressor.DecompressFromBase64(input);
            var t = JsonUtility.FromJson<SeedbankState.MissionImageData>(json);
            
            output.Types = t.types;
            var imageData = System.Convert.FromBase64String(t.base64EncodedString);
            
            output.Texture2D = new Texture2D(t.textureSize, t.textureSize, t.textureFormat, true);
            output.Texture2D.LoadRawTextureData(imageData);
            output.Texture2D.Apply();
            output.Sprite = Sprite.Create(output.Texture2D, new Rect(0.0f, 0.0f, output.Texture2D.width, output.Texture2D.height), new Vector2(0.5f, 0.5f));
            
            return output;
        }

        /// <summary>
        /// This does the same as FromStringAsset, but starts from already parsed data with no
        /// decompression step.
        /// </summary>
        public static Texture2DWithTypeArray FromMissionImageData(SeedbankState.MissionImageData data)
        {
            var output = new Texture2DWithTypeArray();
            
            output.Types = data.types;
            var imageData = System.Convert.FromBase64String(data.base64EncodedString);
            
            output.Texture2D = new Texture2D(data.textureSize, data.textureSize, data.textureFormat, true);
            output.Texture2D.LoadRawTextureData(imageData);
            output.Texture2D.Apply();
            output.Sprite = Sprite.Create(output.Texture2D, new Rect(0.0f, 0.0f, output.Texture2D.width, output.Texture2D.height), new Vector2(0.5f, 0.5f));
            
            return output;
        }
    }
}
