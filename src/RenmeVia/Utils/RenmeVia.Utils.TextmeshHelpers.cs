/*
 * Captures a fixed set of fourteen TextMeshProUGUI text, style and spacing values into a
 * TextMeshProperties value and writes the same fourteen back. A component's look can thus be saved
 * and restored, or copied onto another component. Set also forces right-to-left number and tag
 * handling on whenever the target is an RTLTextMeshPro.
 */
using RTLTMPro;
using TMPro;
using UnityEngine;
using View.UiHelpers;

namespace RenmeVia.Utils
{
	public static class TextMeshHelpers
	{
		public static TextMeshProperties GetTextMeshProperties(TextMeshProUGUI text)
		{
			if (text == null)
			{
				Debug.LogError(
					"TextMeshHelpers Error, a TextMeshPro reference was null, returning default Text settings");
				// After logging, returns default(TextMeshProperties) instead of reading from the
				// null reference.
				return default;
			}

			return new TextMeshProperties()
			{
				currentText = text.text,
				font = text.font,
				color = text.color,
				alignment = text.alignment,
				fontStyle = text.fontStyle,
				overflow = text.overflowMode,
				size = text.fontSize,
				wrapping = text.enableWordWrapping,
				lineSpacing = text.lineSpacing,
				wordSpacing = text.wordSpacing,
				characterSpacing = text.characterSpacing,
				paragraphSpacing = text.paragraphSpacing,
				margin = text.margin,
				autoSize = text.enableAutoSizing
			};
		}

		public static void SetTextMeshProProperties(TextMeshProUGUI textMesh, TextMeshProperties properties)
		{
			// Assigns every captured field in turn; textMesh is used with no null check.
			textMesh.text = properties.currentText;
			textMesh.font = properties.font;
			textMesh.fontStyle = properties.fontStyle;
			textMesh.color = properties.color;
			textMesh.alignment = properties.alignment;
			textMesh.fontSize = properties.size;
			textMesh.overflowMode = properties.overflow;
			textMesh.enableWordWrapping = properties.wrapping;
			textMesh.lineSpacing = properties.lineSpacing;
			textMesh.wordSpacing = properties.wordSpacing;
			textMesh.characterSpacing = properties.characterSpacing;
			textMesh.paragraphSpacing = properties.paragraphSpacing;
			textMesh.margin = properties.margin;
			textMesh.enableAutoSizing = properties.autoSize;

			// These two flags are not part of the captured properties, so any RTL target gets them
			// set to true on every call, whatever the source component had.
			if (textMesh is RTLTextMeshPro rtlTextMesh)
			{
				rtlTextMesh.PreserveNumbers = true;
				rtlTextMesh.FixTags = true;
			}
		}
	}
}
