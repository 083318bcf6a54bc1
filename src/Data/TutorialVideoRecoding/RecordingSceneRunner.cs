/*
 * MonoBehaviour component that declares no fields or methods of its own.
 */
using UnityEngine;

namespace Data.TutorialVideoRecoding
{
    public class RecordingSceneRunner : MonoBehaviour
    {
    }
}
