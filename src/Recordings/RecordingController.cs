/*
 * Singleton component with no members beyond those from MonoSingleton.
 */
using Model;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;

namespace Recordings
{
    public class RecordingController : MonoSingleton<RecordingController>
    {
        
    }
}
