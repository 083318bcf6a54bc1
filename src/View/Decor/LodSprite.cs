/*
 * Holds the renderer of one pooled distant-view quad.
 */
using UnityEngine;

namespace View.Decor
{
    public class LodSprite : MonoBehaviour
    {
        public MeshRenderer meshRenderer;
    }   
}
