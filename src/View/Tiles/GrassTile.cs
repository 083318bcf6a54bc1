/*
 * Animates a grass tile growing in by driving a shader "_Growth" value from 0 to 1 over a random
 * 1.5–3.5 seconds.
 */
using System.Collections;
using Framework;
using UnityEngine;
using View.Tiles.Gameplay;

namespace View.Tiles
{
    public class GrassTile : MonoBehaviour
    {
        [SerializeField] private float chanceToBeFlowers;
        [SerializeField] private GameObject grassBlades, flowers;
        
        private GameObject _grass;
        private MaterialPropertyBlock _grassPb;

        private static class ShaderProps
        {
            /// <summary>
            /// The property ID is looked up once and shared by all instances.
            /// </summary>
            public static readonly int Growth = Shader.PropertyToID("_Growth");
        }

        private void Awake()
        {
        }
        
        public void GrowGrass()
        {
            // Growth is reset to 0 before the object becomes visible.
            UpdateGrowingGrass(0);
            gameObject.SetActive(true);
            StartCoroutine(GrowingCoroutine(Random.Range(1.5f, 3.5f)));
        }
        
        private IEnumerator GrowingCoroutine(float duration)
        {
            float dT = 0f;
            while (dT < duration)
            {
                dT += Time.deltaTime;
                // The 0.05 lead makes growth run ahead of elapsed time. With duration 2 and
                // elapsed 1.99, the value is 1.02, so it can slightly exceed 1 before the loop
                // ends.
                UpdateGrowingGrass((dT + 0.05f) / duration);

                yield return new WaitForEndOfFrame();
            }
            // Pins the final value to exactly 1.
            UpdateGrowingGrass(1);
        }

        private void UpdateGrowingGrass(float length)
        {
            _grassPb.SetFloat(ShaderProps.Growth, length);
            _grass.GetComponent<Renderer>().SetPropertyBlock(_grassPb);
        }
    }
}
