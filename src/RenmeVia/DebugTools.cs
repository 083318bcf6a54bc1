/*
 * Keeps this debug object alive across scene loads and spawns whichever of the performance monitor
 * and cheats prefabs are assigned as its children; with neither assigned it does nothing.
 */
using UnityEngine;

#pragma warning disable CS0649

namespace RenmeVia;

public class DebugTools : MonoBehaviour
{
    public GameObject PerformanceMonitor;
    public GameObject CheatsGUI;

    private void Awake()
    {
        if (PerformanceMonitor == null && CheatsGUI == null)
            return;


        DontDestroyOnLoad(gameObject);


        InitPrefabs();
    }

    private void InitPrefabs()
    {
        if (PerformanceMonitor != null)
            Instantiate(PerformanceMonitor, transform);

        if (CheatsGUI != null)
            Instantiate(CheatsGUI, transform);

    }
}
