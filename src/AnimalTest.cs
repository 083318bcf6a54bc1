/*
 * Walks an animated object forward at its speed and jumps it back 10 units along its forward axis
 * once z reaches 5. Each frame it sets the walk clip's playback rate from speed and size.
 * Randomize needs Start to have run first, since Start fetches the Animation.
 */
using Framework;
using UnityEngine;

public class AnimalTest : MonoBehaviour
{
    [SerializeField] private FloatRange moveSpeed;
    [SerializeField] private FloatRange scale;
    [SerializeField] private float clipSpeedMultiplier;
    [SerializeField] private string walkClipName;

    private Animation _anim;
    private float _scale;
    private float _speed;

    private void Start()
    {
        _anim = GetComponent<Animation>();
        _speed = moveSpeed.AverageValue;
        _scale = scale.AverageValue;
        transform.localScale = _scale * Vector3.one;

        SetAnimationClipSpeed();
    }

    private void Update()
    {
        transform.position += Time.deltaTime * _speed * transform.forward;
        if (transform.position.z >= 5)
        {
            transform.position -= transform.forward * 10;
        }

        SetAnimationClipSpeed();
    }

    private void SetAnimationClipSpeed()
    {
        // Faster animals play the clip faster and larger ones slower: multiplier 2, scale 0.5 and
        // speed 1 give 2 / 0.5 * 1 = 4.
        _anim[walkClipName].speed = clipSpeedMultiplier / _scale * _speed;
    }

    public void Randomize()
    {
        _scale = scale.ChooseRandom();
        transform.localScale = _scale * Vector3.one;
        _speed = moveSpeed.ChooseRandom();

        SetAnimationClipSpeed();
    }
}
