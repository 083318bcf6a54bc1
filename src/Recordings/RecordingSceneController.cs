/*
 * Singleton component with no members of its own beyond MonoSingleton's.
 */
using DG.Tweening;
using Framework;
using Model;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using View.Tiles.Gameplay;

namespace Recordings
{
    public class RecordingSceneController : MonoSingleton<RecordingSceneController>
    {
    }
}
