/*
 * Accepts a typed character only if it is in allowedCharacters and the text, with the character
 * inserted at the caret, still parses as an invariant-culture float. Otherwise it returns '\0',
 * which rejects the character.
 */
using System.Globalization;
using Framework;
using TMPro;

namespace WorldMap
{
    public class SeedInputValidator : TMP_InputValidator
    {
        public string allowedCharacters;

        public override char Validate(ref string text, ref int pos, char ch)
        {
            if (allowedCharacters.Contains(ch.ToString()))
            {
                string newText = text;
                if (newText.IsNullOrEmpty())
                {
                    newText = newText + ch;
                }
                else
                {
                    newText = newText.Insert(pos, ch.ToString());
                }
                
                // For example, "1.5" plus '.' gives "1.5.", which fails to parse and is rejected.
                if (!float.TryParse(newText, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    return '\0';
                
        
                text =   newText;
                pos  += 1;
                return ch;
            }

            return '\0';
        }
    }
}
