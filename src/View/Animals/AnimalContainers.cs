/*
 * Defines small data holders for animal behaviour: a duration paired with an animation curve, a
 * step paired with its clips, and a transition line between two corners that leads to a target
 * cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Framework;
using View.Tiles.New.Landscape;

namespace View.Animals
{ 
    public class MovementCurve
    {
        public float duration;

        public AnimationCurve curve;
    }

    public class BehaviourAnimationReference
    {
        public BehaviourStep step;
        
        public List<AnimationClip> clips;
    }

    public struct ValidTransitionLine
    {
        public Vert corner1;
        public Vert corner2;
        public View.Tiles.Gameplay.Cell transitionTarget;

        public ValidTransitionLine(Vert corner1, Vert corner2, View.Tiles.Gameplay.Cell transitionTarget)
        {
            this.corner1 = corner1;
            this.corner2 = corner2;
            this.transitionTarget = transitionTarget;
        }

        public Vector3 GetRandomPositionOnLine()
        {
            // Picking from 0.3 to 0.7 keeps the point off the corners: corners at x 0 and x 10
            // give an x between 3 and 7.
            float percent = UnityEngine.Random.Range(0.3f, 0.7f);
            
            return Vector3.Lerp(corner1.position, corner2.position, percent);
        }
    }
}
