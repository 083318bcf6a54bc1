using DG.Tweening;
using Febucci.UI.Core;
using Framework;
using UnityEngine;

namespace Global {
  /**
   * Should contain everything needed to get rootDir gameplay scripts up and running.
   */
  public class Initializer : MonoBehaviour {
    public GameObject steamManager;

    void Awake() {
      Debug.Log($"Starting Terra Nil {BuildInfo.FullVersion}...");

      // The capacity is set to 1000 tweens and 200 sequences up front. Debug mode stores target
      // ids so tween errors can be traced to their objects.
      DOTween.Init(false, true, LogBehaviour.Default).SetCapacity(1000, 200);
      DOTween.debugMode = true;
      DOTween.debugStoreTargetId = true;
      
      // Builds the global text animation database before any animated text is used.
      TAnimBuilder.InitializeGlobalDatabase();
    }
  }
}
