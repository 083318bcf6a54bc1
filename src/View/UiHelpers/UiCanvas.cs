/*
 * Singleton marking the UI canvas, used as the parent for spawned UI such as the research point
 * tokens.
 */
using UnityEngine;
using Utils;

namespace View.UiHelpers
{
    public class UiCanvas : MonoSingleton<UiCanvas>
    {
    }
}
