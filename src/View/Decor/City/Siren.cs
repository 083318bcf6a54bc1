/*
 * Drives rotating siren lights in a city scene and keeps every siren in one static registry so
 * they can be switched as a group. Each instance adds itself in Awake and removes itself in
 * OnDestroy. The static TurnOnAllSirens and TurnOffAllSirens walk that list, and Update spins
 * whichever lights are active.
 */
using System.Collections.Generic;
using UnityEngine;

namespace View.Decor.City
{
    public class Siren : MonoBehaviour
    {
        /// <summary>
        /// Created lazily by the first Awake and null until any siren wakes, which is why both
        /// static methods check it first.
        /// </summary>
        public static List<Siren> AllSirens;
        public GameObject lights;
        public float rotSpeed = 1;
        
        void Awake()
        {
            if (AllSirens == null)
            {
                AllSirens = new List<Siren>();
            }
            
            AllSirens.Add(this);
            // Sirens start dark until TurnOn or TurnOnAllSirens is called.
            lights.SetActive(false);
        }

        public void TurnOn()
        {
            if (lights)
            {
                lights.SetActive(true);
            }
        }

        public void TurnOff()
        {
            if (lights)
            {
                lights.SetActive(false);
            }
        }

        public static void TurnOnAllSirens()
        {
            if (AllSirens == null)
                return;
            
            foreach(var s in AllSirens)
            {
                s.TurnOn();
                // Integer Random.Range excludes its upper bound, so each siren gets a starting
                // angle from 0 to 359 degrees and the group does not rotate in phase.
                s.lights.transform.Rotate(Vector3.up, UnityEngine.Random.Range(0, 360));

            }
        }

        public static void TurnOffAllSirens()
        {
            if (AllSirens == null)
                return;
            foreach(var s in AllSirens)
            {
                s.TurnOff();
            }    
        }

        void Update()
        {
            // activeInHierarchy is also false when a parent is inactive, so hidden sirens do not
            // spin. rotSpeed is in degrees per second about the local up axis.
            if (lights.activeInHierarchy)
            {
                lights.transform.Rotate(Vector3.up, rotSpeed * Time.deltaTime);
            }
        }

        private void OnDestroy()
        {
            if(AllSirens != null && AllSirens.Contains(this)) AllSirens.Remove(this);
        }
    }
}
