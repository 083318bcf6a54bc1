/*
 * ScriptableObject type that declares no fields or methods of its own.
 */
using UnityEngine;

namespace Data.Localization
{
    public class UniqueCharacterExtractor : ScriptableObject
    {
    }
}
