/*
 * Plays a randomized animation sequence on an animal object. The sequence is spawn particles, an
 * optional starting move, a random number of middle moves, an optional ending move, then exit
 * particles. Each move goes through PlayMovingAnimation, which starts the clip on the child
 * Animator, slides the object over the ground plane for a random time and then pauses. With Loop
 * set, the object jumps back to where it started, waits a random delay and runs the sequence
 * again.
 */
using Framework;
using UnityEngine;

public class ExtraAnimal : MonoBehaviour
{
    public ParticleSystem SpawnParticles;
    public ParticleSystem ExitParticles;

    public MovingAnimation[] StartingAnimations;
    public MovingAnimation[] MovingAnimations;
    public MovingAnimation[] EndingAnimations;

    /// <summary>
    /// Number of middle moves, drawn again on each pass of AnimRoutine.
    /// </summary>
    public IntRange ActionsRange;

    public bool Loop;
    public FloatRange LoopDelay;

    private Animator _animator;
    private int _actionCount;

    /// <summary>
    /// Recorded in Start and restored before each looped pass, so the movement from the moves does
    /// not build up across loops.
    /// </summary>
    private Vector3 startPos;

    private void Start()
    {
        _animator = GetComponentInChildren<Animator>();
        startPos = transform.position;

        StartCoroutine(AnimRoutine());
    }

    private System.Collections.IEnumerator AnimRoutine()
    {
        _actionCount = ActionsRange.ChooseRandom();
        
        if (SpawnParticles != null)
        {
            SpawnParticles.Play();
        }

        // With an empty array, Random.Range(0, 0) returns 0, which fails the bounds check below,
        // so the starting move is skipped; entries that are null or have no Clip are skipped too.
        int startingAnimId = UnityEngine.Random.Range(0, StartingAnimations.Length);
        if (startingAnimId < StartingAnimations.Length && StartingAnimations[startingAnimId] is {} start && start.Clip != null)
        {
            yield return PlayMovingAnimation(start);
        }
        while (_actionCount > 0)
        {
            // Picks with replacement, so the same move can repeat; for example, an ActionsRange
            // pick of 3 plays three independent draws from MovingAnimations.
            MovingAnimation mid = MovingAnimations[UnityEngine.Random.Range(0, MovingAnimations.Length)];
            yield return PlayMovingAnimation(mid);
            
            _actionCount--;
        }
        int endingAnimId = UnityEngine.Random.Range(0, EndingAnimations.Length);
        if (endingAnimId < EndingAnimations.Length && EndingAnimations[endingAnimId] is { } end && end.Clip != null)
        {
            yield return PlayMovingAnimation(end);
        }

        if (ExitParticles != null)
        {
            ExitParticles.Play();
        }

        if (Loop)
        {
            transform.position = startPos;
            yield return new WaitForSeconds(LoopDelay.ChooseRandom());
            // Starts a fresh coroutine for the next pass, and this one then ends.
            StartCoroutine(AnimRoutine());
        }
    }

    private System.Collections.IEnumerator PlayMovingAnimation(MovingAnimation anim)
    {
        _animator.Play(anim.Clip.name, 0, 0);

        float duration = anim.Duration.ChooseRandom();
        while (duration > 0)
        {
            // LinearVelocity.x drives world x and LinearVelocity.y drives world z, scaled by frame
            // time so the speed is in units per second.
            transform.position += new Vector3(anim.LinearVelocity.x, 0, anim.LinearVelocity.y) * Time.deltaTime;
            duration -= Time.deltaTime;
            yield return null;
        }

        float pause = anim.PauseLength.ChooseRandom();
        yield return new WaitForSeconds(pause);
    }

    [System.Serializable]
    public class MovingAnimation
    {
        public AnimationClip Clip;

        public Vector2 LinearVelocity;
        public FloatRange Duration;
        public FloatRange PauseLength;
    }
}
