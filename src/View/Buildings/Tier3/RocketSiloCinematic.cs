/*
 * Turns the emptied silo into a pond after launch. Play starts a coroutine that waits, runs the
 * waterfalls, raises the water plane, and stops the emission. It then blends the silo material's
 * _Blend from 0 to 1 and grows 200 reeds in a ring near the edge and 50 pads inside it. Each plant
 * is picked by weight from the enabled prefabs and scaled up from nearly nothing. Start zeroes
 * _Blend so the silo shows its first look until the blend runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Framework;
using UnityEngine;
using Utils;
using View.Decor;
using Random = System.Random;

namespace View.Buildings.Tier3
{
    public class RocketSiloCinematic : MonoSingleton<RocketSiloCinematic>
    {
        public ParticleSystem[] waterfalls;
        public Transform waterPlane;
        public float blendDuration = 3f;
        public float waterFlowDelay = 20f;

        [SerializeField] private BatchedObjectDecorator reedBatchReference;

        [SerializeField] private BatchedObjectDecorator padBatchReference;

        [SerializeField] private float waterVegRadius = 3f;

        [SerializeField] private float waterVegEdgeThickness = 0.5f;

        /// <summary>
        /// Renderer.material gives this renderer its own material instance, so the blend changes
        /// this silo only.
        /// </summary>
        private Material _siloMaterial;

        private List<Transform> _vegetation; 

        private void Start()
        {
            // Guarded so a material that Play already fetched is not fetched again.
            if (_siloMaterial == null)
            {
                _siloMaterial = GetComponent<MeshRenderer>().material;
                _siloMaterial.SetFloat("_Blend", 0f);
            }

            if (_vegetation == null)
            {
                _vegetation = new List<Transform>();
            }
        }

        public void Play()
        {
            if (_siloMaterial == null)
            {
                _siloMaterial = GetComponent<MeshRenderer>().material;
            }

            StartCoroutine(SiloCutsceneRoutine());
        }

        private IEnumerator SiloCutsceneRoutine()
        {
            if (_vegetation == null)
            {
                _vegetation = new List<Transform>();
            }

            // With the defaults, the timeline runs like this: waterfalls start at 20 s, the plane
            // rises from 21 to 26 s, emission stops at 26 s, and the blend runs from 27 to 30 s.
            yield return new WaitForSeconds(waterFlowDelay);
            foreach (var waterfall in waterfalls)
            {
                waterfall.Play();
            }
            
            yield return new WaitForSeconds(1f);
            
            waterPlane.DOLocalMoveY(0.81f, 5f).SetEase(Ease.OutSine);

            yield return new WaitForSeconds(5f);

            foreach (var waterfall in waterfalls)
            {
                // Turning off emission stops new particles while the existing ones finish their
                // lifetime.
                var emission = waterfall.emission;
                emission.enabled = false;
            }

            _siloMaterial.DOFloat(1f, "_Blend", blendDuration).SetDelay(1f);

            // Only enabled prefabs count toward the total weight.
            var totalWeight = 0f;
            var prefabs = new List<BatchedObjectDecorator.PrefabToBatch>();
            foreach (var pf in reedBatchReference.Prefabs)
            {
                if (pf.Enabled)
                {
                    prefabs.Add(pf);
                }
            }

            foreach (var prefab in prefabs)
            {
                totalWeight += prefab.Weight;
            }

            for (var i = 0; i < 200; i++)
            {
                // The radius lies between (radius - edge - a random 0 to 0.3) and radius; with the
                // defaults, the inner bound falls between 2.2 and 2.5, and the outer bound is 3.
                var radius = UnityEngine.Random.Range(waterVegRadius - waterVegEdgeThickness - UnityEngine.Random.Range(0f, 0.3f),
                    waterVegRadius);
                var theta = UnityEngine.Random.Range(0f, 2 * Mathf.PI);

                // Weighted pick: a random value is reduced by each weight until it drops below
                // zero. E.g. with weights 1 and 3 and a value of 2.5, it becomes 1.5 and then
                // -1.5, so the second prefab is picked. The Max with 1 means a total below 1 can
                // leave the value unspent, and then prefabs[0] is kept.
                var selectedWeight = UnityEngine.Random.value * Mathf.Max(totalWeight, 1);
                var selectedPrefab = prefabs[0];
                foreach (var prefab in prefabs)
                {
                    selectedWeight -= prefab.Weight;
                    if (selectedWeight < 0)
                    {
                        selectedPrefab = prefab;
                        break;
                    }
                }

                var instantiated =
                    UnityEngine.Object.Instantiate(selectedPrefab.Prefab, waterPlane);
                instantiated.transform.localPosition = new Vector3(Mathf.Cos(theta) * radius, 0f, Mathf.Sin(theta) * radius);
                // Rotation is set in world space to a fixed 45 degree yaw for every plant.
                instantiated.transform.rotation = Quaternion.Euler(new Vector3(0f, 45f, 0f));
                // MinScale's x and y serve as the lower and upper scale bounds.
                var newScale = UnityEngine.Random.Range(selectedPrefab.MinScale.x, selectedPrefab.MinScale.y) * Vector3.one;
                // Plants start at 0.01 and grow over 0.5 s after a random delay of up to 1.5 s, so
                // they pop in staggered.
                instantiated.transform.localScale = 0.01f * Vector3.one;
                instantiated.transform.DOScale(newScale, 0.5f).SetEase(Ease.OutCubic).SetDelay(UnityEngine.Random.Range(0, 1.5f));
            }

            var totalPadWeight = 0f;
            var padPrefabs = new List<BatchedObjectDecorator.PrefabToBatch>();
            foreach (var pad in padBatchReference.Prefabs)
            {
                if (pad.Enabled)
                {
                    padPrefabs.Add(pad);
                }
            }

            foreach (var prefab in padPrefabs)
            {
                totalPadWeight += prefab.Weight;
            }

            for (var i = 0; i < 50; i++)
            {
                var selectedWeight = UnityEngine.Random.value * Mathf.Max(totalPadWeight, 1);
                var selectedPrefab = padPrefabs[0];
                foreach (var prefab in padPrefabs)
                {
                    selectedWeight -= prefab.Weight;
                    if (selectedWeight < 0)
                    {
                        selectedPrefab = prefab;
                        break;
                    }
                }

                var instantiated =
                    UnityEngine.Object.Instantiate(selectedPrefab.Prefab, waterPlane);
                // Pads are spread evenly inside radius minus edge, 2.5 with the defaults, which
                // keeps them inside the reed ring.
                var padPosition = UnityEngine.Random.insideUnitCircle * (waterVegRadius - waterVegEdgeThickness);
                instantiated.transform.localPosition = new Vector3(padPosition.x, 0f, padPosition.y);
                instantiated.transform.rotation = Quaternion.Euler(new Vector3(0f, 45f, 0f));
                var newScale = UnityEngine.Random.Range(selectedPrefab.MinScale.x, selectedPrefab.MinScale.y) * Vector3.one;
                instantiated.transform.localScale = 0.01f * Vector3.one;
                instantiated.transform.DOScale(newScale, 0.5f).SetEase(Ease.OutCubic).SetDelay(UnityEngine.Random.Range(0, 1.5f));
            }
        }
    }
}
