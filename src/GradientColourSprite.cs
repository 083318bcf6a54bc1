using UnityEngine;

public class GradientColourSprite : MonoBehaviour
{
    [SerializeField]
    private Gradient _gradient;

    private float _t = -1f;

    private void Awake()
    {
        // -1 marks "not set"; an Initialize before Awake (an inactive object wakes only when
        // activated) keeps the given value, and one after Awake applies its own colour.
        if(_t == -1f)
            _t = Random.value;
        GetComponent<SpriteRenderer>().color = _gradient.Evaluate(_t);
    }

    public void Initialize(float t)
    {
        _t = t;
        GetComponent<SpriteRenderer>().color = _gradient.Evaluate(_t);
    }
}
