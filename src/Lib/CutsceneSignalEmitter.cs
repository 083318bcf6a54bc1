/*
 * Exposes a callable method on a scene object that ends the intro cutscene through
 * CutsceneHandler's singleton.
 */
using UnityEngine;
using View.Cutscenes;

namespace Lib
{
  public class CutsceneSignalEmitter : MonoBehaviour
  {
    public void EndOfIntroCutscene() => CutsceneHandler.Instance.EndOfIntroCutscene();
  }
}
