/*
 * Animates a menu bird that appears after a random 5 to 8 second delay and then flies off,
 * shrinking and fading as a simulated distance grows. The position step, scale and alpha are all
 * divided by _travelDistance. That distance rises each frame by the speed that WithZ(0) removes
 * from the velocity, which gives a perspective effect. Once the bird drops below y = -2 it waits
 * _respawnDelay, then ResetPosition puts it back at its start position and distance.
 */
using System;
using Framework;
using UnityEngine;

public class MainMenuBird : MonoBehaviour
{
    [SerializeField] private float Speed = 1f;
    [SerializeField] private float StartDistance = 10f;
    [SerializeField] private float StartScale = 1f;
    [SerializeField] private Vector3 Direction;
    [SerializeField] private FloatRange AnimChangeTime;

    private static readonly int Flap = Animator.StringToHash("Flap");

    private float _travelDistance;
    private SpriteRenderer _spriteRenderer;
    private Animator _animator;
    private float _ticker;
    private Vector3 _startPos;
    private float _respawnDelay;
    private float _startDelay;

    void Start()
    {
        _startPos = transform.position;
        _travelDistance = StartDistance;
        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        _animator = GetComponentInChildren<Animator>();
        _ticker = AnimChangeTime.ChooseRandom();

        _spriteRenderer.enabled = false;
        _startDelay = UnityEngine.Random.Range(5f, 8f);
    }

    void Update()
    {
        _startDelay -= Time.deltaTime;

        if (_startDelay > 0)
        {
            return;
        }
        
        _spriteRenderer.enabled = true;
        
        var velocity = Speed * Direction.normalized;
        var horizontalVelocity = velocity.WithZ(0);
        // Speed of the part of the velocity that WithZ(0) removes; it only increases the distance
        // and never moves the transform directly.
        var verticalSpeed = (velocity - horizontalVelocity).magnitude;

        _travelDistance += Time.deltaTime * verticalSpeed;

        transform.position += horizontalVelocity * Time.deltaTime / _travelDistance;
        transform.localScale = Vector3.one * StartScale / _travelDistance;
        // Alpha is 4 / distance, clamped to 0..1: at the default StartDistance of 10 that gives
        // 0.4, and it falls further as the distance grows.
        _spriteRenderer.color = _spriteRenderer.color.WithAlpha(Mathf.Clamp01(4 / _travelDistance));

        _ticker -= Time.deltaTime;
        if (_ticker <= 0)
        {
            // Flips the Flap bool each time a random interval runs out, so the wing state keeps
            // alternating.
            _animator.SetBool(Flap, !_animator.GetBool(Flap));
            _ticker = AnimChangeTime.ChooseRandom();
        }

        if (transform.position.y < -2)
        {
            // _respawnDelay starts at 0, so the first reset happens on the first frame below y =
            // -2; later waits come from the 0 to 3 seconds set in ResetPosition.
            _respawnDelay -= Time.deltaTime;
            if (_respawnDelay < 0)
            {
                ResetPosition();
            }
        }
    }

    private void ResetPosition()
    {
        transform.position = _startPos;       
        _travelDistance = StartDistance;
        _spriteRenderer.color = Color.white;
        _spriteRenderer.enabled = true;
        _respawnDelay = UnityEngine.Random.Range(0, 3f);
    }
}
