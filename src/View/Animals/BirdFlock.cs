/*
 * Hides each bird whose random roll beats its spawn chance and nudges the rest slightly at
 * wake-up, then moves the whole flock in a straight line to an end point over a random duration
 * and destroys it on arrival.
 */
using System.Collections.Generic;
using DG.Tweening;
using Framework;
using UnityEngine;

namespace View.Animals
{
    public class BirdFlock : MonoBehaviour
    {
        [SerializeField] private List<FlyingBird> birds = null;
        [SerializeField] private FloatRange flyingTime = null;

        private void Awake ()
        {
            foreach (FlyingBird bird in birds)
            {
                // A bird is kept only when the roll is at most spawnChance: 1 always keeps it, 0
                // almost always hides it.
                if (Random.value > bird.spawnChance)
                {
                    bird.gameObject.SetActive(false);
                    continue;
                }

                bird.transform.localPosition += Random.insideUnitSphere * 0.1f;
            }
        }

        public void FlyFromTo (Vector3 start, Vector3 end)
        {
            Debug.DrawLine(transform.position, end, Color.yellow, 10);
            transform.LookAt(end);
            transform.DOMove(end, flyingTime.ChooseRandom()).SetEase(Ease.Linear).OnComplete(() => Destroy(gameObject));
        }
    }
}
