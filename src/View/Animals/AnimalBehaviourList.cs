/*
 * Holds an animal type's behaviour configuration. AnimalBehaviourList keeps the idle and
 * interaction behaviours, the turn step, idle timing and the weighted behaviour list, and Init
 * fills in the default pick chance and the total weight before setting the initialised flag.
 * AnimalBehaviourSettings is a serializable struct of per-animal movement tuning, including the
 * flight speed factor that the air steps multiply into their durations.
 */
using System;
using System.Collections.Generic;
using Data;
using UnityEngine;
using Framework;



namespace View.Animals
{
    public class AnimalBehaviourList
    { 
        public bool initialised = false;
        
        //Variables used for looking up asset shipping information including obj names and config;
        public AnimalBehaviour idle; // Unified asset for curve and anim
        public List<AnimalBehaviour> InteractionBehaviours;
        
        public BehaviourStep turn; // Step with position reservation and animation

        [Tooltip("The minimum time (in seconds) an animal should spend idling before considering new behaviour")]
        public float minIdleTime = 0;
        [Tooltip("Chance of picking a new behaviour once every second after minIdleTime has been met. If set to 0, it will use defaultPickNewBehaviourChance in the AnimalsPrefabHolder\n\nThis should be a percentage change given as a number between 0 - 100")]
        public float pickNewBehaviourChance = 0; 

        private float _totalWeight = 0;
        /// <summary>
        /// Sum of every behaviours entry's weight, computed by Init; it reads 0 until Init has run.
        /// </summary>
        public float TotalWeight => _totalWeight;

        //Variables used for evaluating non-asset driven objects
        public List<BehaviourContainer> behaviours;
        
        public MovementCurve startCurve; // From the start of the animation to target
        public MovementCurve endCurve; // From the target to the end of the animation
        
        /// <summary>
        /// InteractionBehaviours and behaviours are read through Count, so either being null makes
        /// Init throw. Repeated calls recompute the same total, because the sum restarts at 0.
        /// </summary>
        public void Init(string animalTypeName)
        {
            if (idle)
            {
                foreach (BehaviourStep b in idle.behaviourSteps)
                {
                }
            }
            
            

            if (InteractionBehaviours.Count > 0)
            {
                foreach (AnimalBehaviour ab in InteractionBehaviours)
                {
                    foreach (BehaviourStep b in ab.behaviourSteps)
                    {
                    }
                }
            }
            
            if (pickNewBehaviourChance == 0)
            {
                // Only a value of exactly 0 is replaced, so once it holds a non-zero chance later
                // Init calls keep it.
                pickNewBehaviourChance = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.defaultPickNewBehaviourChance;
            }
            
            _totalWeight = 0;
            for (int i = 0; i < behaviours.Count; i++)
            {
                // Example: weights 2, 3 and 5 give a TotalWeight of 10.
                _totalWeight += behaviours[i].weight;
            }

            // Set last, after the chance and total weight are in place.
            initialised = true;
        }
    }

    [Serializable]
    public struct AnimalBehaviourSettings
    {
        [Tooltip("Normal move speed")]
        public float moveSpeed;
        [Tooltip(
            "How much does the size of the animal affect its speed.\n\n" +
            
            "This is a factor, so setting it close to 0 will give size almost no impact, " +
            "while making it 1 will give it a 100% impact. It can be set to higher than 1, but " +
            "that will leave us with a very wide range of movement speeds to calibrate for.\n\n" +
            
            "The default value is 0.5")]
        public float sizeSpeedFactor;
        [Tooltip("Turn speed when stationary, given in degrees per second \n\nThe value should generally be in the range of 45 (very slow) to 300 (very fast)")]
        public float stationaryTurnSpeed;

        [Tooltip("How long it takes the animal to complete its 90-degree turn animation")]
        public float ninetyDegreeTurnDuration;
        [Tooltip("How long it takes the animal to complete its 180-degree turn animation")]
        public float oneEightyDegreeTurnDuration;
        [Tooltip("How far the animal needs to move when doing a turn. Here 1 approximately equals the length of 1 tile.\n\nA typical value will be between 0.3 and 3.")]
        public float turnLength;
        
        [Tooltip("How many adjacent nodes should be reserved when making position reservations. It will make animals keep more space between each other and to obstacles.\n\n" +
                 
                 "The actual range can be seen by looking at animals in-game while the \"gizmos\" overlay is active. The blue criss-cross circle around them is their reservation space.\n\n" +
                 
                 "Increase if the animals clip into each other or terrain, decrease if they get stuck a lot.")]
        public int nodeDistanceToReserve;

        [Tooltip("Does the animal live underwater")]public bool aquatic;

        public bool restrictToHeight;
        public IntRange heightTarget;
        
        [Tooltip("Can the animal fly")]
        public bool canFly;
        /// <summary>
        /// Multiplies MoveSpeed when the air steps time their splines: MoveSpeed 2 with factor 1.5
        /// flies at 3 units per second, so a 12-unit path takes 4 seconds.
        /// </summary>
        public float flightMoveFactor;
        public float airTurnLength;
        [Tooltip("How high should this animal try to fly")]
        public float targetFlightHeight;

        [Tooltip("Which behaviour mode does this animal spawn into")]
        public BehaviourMode defaultBehaviourMode;
        
        public bool mustMoveOnLand;
        public bool mustMoveInWater;

        public bool forceUseActivatedTileAsHomeTile;

        public void ValidateBehaviourSettings()
        {
        }
    }
}
