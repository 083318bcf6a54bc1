// Stand-in for TextMeshPro's TMP_InputField and TMP_InputValidator: keeps its text, passing each character through the custom validator when one is set; no typing UI.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum CharacterValidation { None, CustomValidator }

        [SerializeField] string m_Text = string.Empty;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] TMP_InputValidator m_InputValidator;

        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public CharacterValidation characterValidation { get => m_CharacterValidation; set => m_CharacterValidation = value; }
        public TMP_InputValidator inputValidator { get => m_InputValidator; set => m_InputValidator = value; }

        /// <summary>Setting the text runs every character through the custom validator, as typing would.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                string input = value ?? string.Empty;
                if (m_CharacterValidation == CharacterValidation.CustomValidator && m_InputValidator != null)
                {
                    string accepted = string.Empty;
                    int pos = 0;
                    foreach (char ch in input)
                    {
                        int before = accepted.Length;
                        char r = m_InputValidator.Validate(ref accepted, ref pos, ch);
                        // A validator that accepts without inserting leaves the insertion to the field.
                        if (r != '\0' && accepted.Length == before) { accepted = accepted.Insert(Mathf.Clamp(pos, 0, accepted.Length), r.ToString()); pos++; }
                    }
                    input = accepted;
                }
                m_Text = input;
            }
        }
    }

    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
