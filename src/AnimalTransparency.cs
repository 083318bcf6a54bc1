/*
 * Swaps every child renderer between its original material and a faded copy. Init must run first,
 * because it caches both materials for each renderer. TurnTransparent and TurnOpaque are
 * coroutines that wait the given seconds. They then swap materials unless _isTransparent shows the
 * state already matches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class AnimalTransparency : MonoBehaviour
{
    private static readonly int Opacity = Shader.PropertyToID("_Opacity");

    private View.Animals.Animal animal;

    bool _isTransparent;
    Renderer[] _renderers;
    Dictionary<Renderer, Material> _opaqueMats, _transparentMats;

    public void Init(View.Animals.Animal animal)
    {
        _renderers = GetComponentsInChildren<Renderer>(true);

        _opaqueMats = new Dictionary<Renderer, Material>();
        _transparentMats = new Dictionary<Renderer, Material>();

        foreach (var rend in _renderers)
        {
            // Read before touching rend.material, which replaces the renderer's material with its
            // own instance, so this keeps the original shared one.
            _opaqueMats[rend] = rend.sharedMaterial;
            _transparentMats[rend] = new Material(rend.material)
            {
                shader = Shader.Find("PainterlyBuildingFade")
            };
        }
    }

    public IEnumerator TurnTransparent(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        if (_isTransparent)
            yield break;

        _isTransparent = true;
        foreach (var rend in _renderers)
        {
            // Skips renderers destroyed since Init, which Unity's null check reports as false.
            if (!rend || !_transparentMats.ContainsKey(rend))
                continue;

            rend.sharedMaterial = _transparentMats[rend];
            // Opacity is written into the cached copy each time it is applied.
            rend.sharedMaterial.SetFloat(Opacity, 0.2f);
        }
    }

    public IEnumerator TurnOpaque(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        if (!_isTransparent)
            yield break;

        _isTransparent = false;
        foreach (var rend in _renderers)
        {
            if (!rend || !_opaqueMats.ContainsKey(rend))
                continue;

            rend.sharedMaterial = _opaqueMats[rend];
        }
    }
}
