/*
 * Animation references for one behaviour mode: idle, turn, stationary turns (plain, 90 and 180),
 * plus a list of further animations. As a struct it is copied by value.
 */
using System.Collections.Generic;
using View.Animals;


namespace Data
{
    public struct BehaviourModeAnimationSheetEntry
    {
        public BehaviourAnimationReference idle;
        public BehaviourAnimationReference turn;
        public BehaviourAnimationReference turnStationary;
        public BehaviourAnimationReference turnStationary90;
        public BehaviourAnimationReference turnStationary180;
        public List<BehaviourAnimationReference> animationList;
    }
}
