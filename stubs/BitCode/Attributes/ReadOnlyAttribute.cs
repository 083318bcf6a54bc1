// Replacement for the BitCode platform library: [ReadOnly], which marks a field as shown but not editable in the inspector.
using System;

namespace BitCode.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute
    {
        /// <summary>
        /// When true the field is locked only while the game runs; false locks it always.
        /// </summary>
        public ReadOnlyAttribute(bool runtimeOnly)
        {
            RuntimeOnly = runtimeOnly;
        }

        public bool RuntimeOnly { get; }
    }
}
