/*
 * Awake shifts the renderer's depth by a random amount of up to 0.05 either way, then removes this
 * component. Initialize(false) skips the grow animation by forcing ScaleOnStart's final scale.
 */
using Framework;
using Sirenix.OdinInspector;
using UnityEngine;

public class Appendage : MonoBehaviour
{
    public float SpawnWeight => _spawnWeight;
    [SerializeField, Range(0f, 1f)] private float _spawnWeight = 1f;
    [SerializeField]
    private Renderer _renderer;

    public void Initialize(bool animate)
    {
        if (!animate)
            GetComponent<ScaleOnStart>().ForceScale();
    }
    
    private void Awake()
    {
        _renderer.transform.position += new Vector3(0f, 0f, Random.Range(-.05f, .05f));
        Destroy(this);
    }
}
