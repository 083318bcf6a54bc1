/*
 * Scatters a moth swarm when the selected tile is within one unit of this object, and keeps the
 * hovering swarm hidden until a random delay passes with no nearby selection.
 */
using Framework;
using UnityEngine;
using Utils;
using View.Handlers.Selection;

public class Moths : MonoBehaviour
{
    [SerializeField] private ParticleSystem hoveringMoths;
    [SerializeField] private ParticleSystem scatteringMoths;
    
    [SerializeField] private FloatRange reappearDelay;

    private ParticleSystem.EmissionModule _hoverEmission;
    private ParticleSystem.MainModule _hoverMain;
    private float _reappearDelay;

    private void Start()
    {
        // The emission and main modules are handles into the particle system, so changes made
        // through these cached fields apply to it.
        _hoverEmission = hoveringMoths.emission;
        _hoverMain = hoveringMoths.main;
    }

    void Update()
    {
        // With no tile selected, the timer below does not run, so moths that are hidden stay
        // hidden until a selection exists.
        if (SelectionHandler.Instance.SelectedTile == null)
        {
            return;
        }
        
        if ((SelectionHandler.Instance.SelectedTile.transform.position - transform.position).sqrMagnitude <
            1)
        {
            // Scattering starts only once the previous delay has run out; keeping a nearby tile
            // selected restarts the delay every frame without replaying the scatter.
            if (_reappearDelay <= 0)
            {
                scatteringMoths.Play();
                _hoverEmission.enabled = false;
                _hoverMain.startLifetimeMultiplier = 0.3f;
            }

            _reappearDelay = reappearDelay.ChooseRandom();
        }

        _reappearDelay -= Time.deltaTime;
        if (_reappearDelay <= 0)
        {
            _hoverMain.startLifetimeMultiplier = 1f;
            _hoverEmission.enabled = true;
        }
    }
}
