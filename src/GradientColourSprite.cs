using UnityEngine;

public class GradientColourSprite : MonoBehaviour
{
    [SerializeField]
    private Gradient _gradient;

    private float _t = -1f;

    private void Awake()
    {
        // -1 marks "not set"; an Initialize before Awake, as when set right after AddComponent,
        // keeps the given value.
        if(_t == -1f)
            _t = Random.value;
        GetComponent<SpriteRenderer>().color = _gradient.Evaluate(_t);
    }

    public void Initialize(float t)
    {
        _t = t;
    }
}
