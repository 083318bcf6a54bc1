/*
 * Provides a base MonoBehaviour for on-screen debug panels drawn with Unity's immediate-mode GUI.
 * Awake can keep a root object alive across scene loads and builds one shared GUIStyle. DrawDebug
 * scales a padded box to the screen width, opens a layout area, resizes the font and hands off to
 * the virtual DrawDebugInfo. Subclasses override DrawDebugInfo and write lines through DrawHeading
 * and DrawProperty, which both use that shared style.
 */
using UnityEngine;

using Object = UnityEngine.Object;

namespace RenmeVia
{
    public class DebugOnGui : MonoBehaviour
    {
        [SerializeField]
        private bool dontDestroyOnLoad = true;

        /// <summary>
        /// Base size that we'll expand to a bit.
        /// </summary>
        [SerializeField]
        private Vector2 baseSize = new Vector2(500, 500);

        /// <summary>
        /// Base font size that we'll expand to a bit.
        /// </summary>
        private int baseFontSize = 20;

        /// <summary>
        /// The default screen size we're designing for. 
        /// </summary>
        private float defaultScreenSize = 1280;

        private GUIStyle guiStyle;

        protected virtual void Awake()
        {
            // DontDestroyOnLoad only applies to root GameObjects, so a parented instance is left
            // to follow its scene.
            if (this.dontDestroyOnLoad && this.transform.parent == null)
            {
                DontDestroyOnLoad(this.gameObject);
            }

            // The style must exist before any drawing, so subclasses overriding Awake have to call
            // this base version.
            this.guiStyle = new GUIStyle();
            this.guiStyle.fontSize = this.baseFontSize;
            this.guiStyle.normal.textColor = Color.white;
        }

        protected virtual void OnGUI()
        {
        }

        /// <summary>
        /// Gets the current size multiplier.
        /// </summary>
        private float UpdatedScale()
        {
            // For example, a 1920-pixel-wide screen gives 1920 / 1280 = 1.5.
            return (Screen.width / this.defaultScreenSize);
        }

        private void DrawDebug()
        {
            float offset = 20f;
            float padding = 10f;

            float scale = this.UpdatedScale();

            // At scale 1.5 the box sits at (20, 70) and measures 750 by 750.
            Rect debugRect = new Rect(offset, offset + 50, this.baseSize.x * scale, this.baseSize.y * scale);
            GUI.Box(debugRect, string.Empty);
            GUI.Box(debugRect, string.Empty);

            // Insetting each edge by 10 leaves a 730 by 730 content area inside the 750 box.
            debugRect.xMin += padding;
            debugRect.xMax -= padding;
            debugRect.yMin += padding;
            debugRect.yMax -= padding;

            // Every BeginArea needs a matching EndArea, so overrides of DrawDebugInfo must not
            // leave the layout area early.
            GUILayout.BeginArea(debugRect);

            // The font is resized on each draw to follow screen width changes; the cast truncates,
            // so scale 0.75 gives 15.
            this.guiStyle.fontSize = (int)(this.baseFontSize * scale);

            this.DrawDebugInfo();


            GUILayout.EndArea();
        }

        protected virtual void DrawDebugInfo() { }

        protected void DrawHeading(string heading)
        {
            GUILayout.Label("<color=#FFFF00>" + heading + ":</color>", this.guiStyle);
        }

        protected void DrawProperty(string propertyName, string propertyValue)
        {
            GUILayout.Label("<color=#55ff55>" + propertyName + ":</color> " + propertyValue, this.guiStyle);
        }

        protected void LogInfo(string message, params object[] args)
        {
            // Frame count and real time are inserted before formatting, while args still fill any
            // numbered placeholders in the caller's message.
            message = "<color=#55ff55>[DBG-NET-SERVICE]</color> " + message + "     " + $"({Time.frameCount} / {Time.realtimeSinceStartup})";
            Debug.LogFormat(message, args);
        }
    }
}
