/*
 * Tints a tile's highlight renderer through a cached MaterialPropertyBlock, and each Colour writes
 * one channel of _TintColor. AddHighlight turns on the RendererShapeMatcher child and asks it for
 * the renderer and Y rotation that fit this tile within the highlighted set. It then writes the
 * tint and places each enabled child renderer at the tile's position. Clear removes the blocks
 * from enabled renderers, turns the renderers off, zeroes the cached tint and hides the matcher
 * object.
 */
using System.Collections.Generic;
using UnityEngine;
using View.Tiles.Gameplay;

namespace View.Effects
{
    public class Highlight : MonoBehaviour
    {
        /// <summary>
        /// Each value selects one tint channel: red, green or blue in that order.
        /// </summary>
        public enum Colour
        {
            AffectedAndInc = 0,
            Allowed = 1,
            PossibleAndNegativeAndDec = 2
        }

        private static readonly int TintColor = Shader.PropertyToID("_TintColor");

        private MaterialPropertyBlock _properties;
        private bool _isInstanced;
        private GameplayTile _tile;

        private RendererShapeMatcher _rendererMatcher;

        void Awake()
        {
            _properties = new MaterialPropertyBlock();
            _tile = GetComponent<GameplayTile>();
            _rendererMatcher = GetComponentInChildren<RendererShapeMatcher>();
        }

        void Start()
        {
        }

        public void AddHighlight(Colour channel, HashSet<GameplayTile> highlightedTiles)
        {
            _rendererMatcher.gameObject.SetActive(true);
            
            var correctRenderer = _rendererMatcher.GetCorrectRendererForHighlight(_tile, highlightedTiles);
            var renderer = correctRenderer.renderer;
            
            var colourValue = Color.black;
            
            switch (channel)
            {
                case Colour.AffectedAndInc:
                    colourValue = new Color(1, 0, 0, 0);
                    break;
                case Colour.Allowed:
                    colourValue = new Color(0, 1, 0, 0);
                    break;
                case Colour.PossibleAndNegativeAndDec:
                    colourValue = new Color(0, 0, 1, 0);
                    break;
            }
            
            // When the renderer already has a block, the new channel is added to the tint cached
            // in _properties and clamped, so highlights combine. For example, red followed by blue
            // gives (1,0,1), and alpha keeps its old value.
            if (renderer.HasPropertyBlock())
            {
                var oldColour = _properties.GetColor(TintColor);
                var newColour = new Color(Mathf.Clamp01((colourValue.r + oldColour.r)), Mathf.Clamp01((colourValue.g + oldColour.g)), Mathf.Clamp01((colourValue.b + oldColour.b)), oldColour.a);
                _properties.SetColor(TintColor, newColour);
            }
            else
            {
                _properties.SetColor(TintColor, colourValue);   
            }

            // The matcher decides the rotation about Y so the chosen shape lines up with
            // neighbouring highlighted tiles.
            renderer.transform.rotation = Quaternion.Euler(0, correctRenderer.rotation, 0);

            // run the _properties defined above through the renderer
            renderer.SetPropertyBlock(_properties);

            renderer.enabled = true;

            _isInstanced = true;

            UpdateTileHighlightTransform();
        }

        private void UpdateTileHighlightTransform()
        {
            foreach (var r in _rendererMatcher.rendererChildren)
            {
                if (r.enabled == false)
                    continue;
                
                var t = r.transform;

                t.position = transform.position;
                // The zero Y scale flattens each highlight onto the tile's position.
                t.localScale = new Vector3(1, 0, 1);
            }
        }

        public void Clear()
        {
            _isInstanced = false;
            
            var highlightRenderers = _rendererMatcher.GetComponentsInChildren<Renderer>();
            
            foreach (var asset in highlightRenderers)
            {
                if (asset.enabled == false)
                    continue;
                
                asset.SetPropertyBlock(null);
            }
            
            _rendererMatcher.TurnOffRenderers();

            // Resetting the cached tint means a later highlight does not carry channels from
            // before the Clear.
            _properties.SetColor(TintColor, new Color(0, 0, 0, 0));
            _rendererMatcher.gameObject.SetActive(false);
        }
    }
}
