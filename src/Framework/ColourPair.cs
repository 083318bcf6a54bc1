using System;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// Two colours set together, e.g. one for a rise and one for a fall.
    /// </summary>
    [Serializable]
    public class ColourPair
    {
        public Color First;
        public Color Second;
    }
}
