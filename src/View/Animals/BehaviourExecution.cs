using Dreamteck.Splines;
using UnityEngine;

namespace View.Animals
{
    /// <summary>
    /// Represents a Behaviour that is being executed.
    /// The duration countdown will start as soon as the BehaviourExecution gets instantiated, which should happen when the animal starts to execute the BehaviourStep.
    /// </summary>
    public class BehaviourExecution
    {
        /// <summary>
        /// The constructor that takes only step and bc never sets hasMovement, curveMovement,
        /// turningLeft, interactionSlot or storedPosition, so they keep their defaults: false, null
        /// and 0.
        /// </summary>
        public BehaviourStep step;      // The step being executed
        public float duration;          // The time the animal will take to finish this BehaviourStep
        public bool hasMovement;        // If true, this behaviour step has a movement (e.g.: jump, walk) along a spline or a node
        /// <summary>
        /// This field is not assigned by any constructor here, so it stays 0 until something
        /// outside the constructors sets it. Example: a 2 second walk over 10 frames gives 0.1 per
        /// frame.
        /// </summary>
        public float movementStep;      // This is the division of the movement for each frame. If a walk has to happen over 2 seconds and it needs 10 frames to complete, for instance, this value is the progress of the movement that has to happen on each frame. !Only valid fom nodemovements, not splines
        public bool turningLeft;        // Will be true if the animal is currently turning left. This is defined on Default Code 1 and 2 because they have no reference to the direction they have turned. Other BehaviourSteps don't need this variable
        /// <summary>
        /// Null whenever no spline was passed, and hasMovement is true only when this is not null,
        /// so the two always agree right after construction.
        /// </summary>
        public CurveMovementTracker curveMovement;  // The CuverMovementTracker that will be used to track the movement of the animal along the spline

        public AnimalInteractionSlot interactionSlot;

        // Store temporary values for certain situations.
        public Vector3? storedPosition;     // Whenever the animal has to go to where it was before doing this BehaviourStep, this value is not null

        /// <summary>
        /// Constructor for BehaviourSteps that don't have Duration or movements
        /// </summary>
        /// <param name="step">the BehaviourStep that this execution will represent</param>
        /// <param name="bc">The BehaviourController that is calling this execution</param>
        public BehaviourExecution(BehaviourStep step, BehaviourController bc)
        {
            this.step = step;
            this.duration = 0;
        }

        /// <summary>
        /// Constructor for BehaviourSteps that have a fixed duration and don't have movements
        /// </summary>
        /// <param name="step">the BehaviourStep that this execution will represent</param>
        /// <param name="bc">The BehaviourController that is calling this execution</param>
        /// <param name="duration">The amount of time this BehaviourStep will take to finish</param>
        public BehaviourExecution(BehaviourStep step, BehaviourController bc, float duration)
        {
            this.step = step;
            this.duration = duration;
        }

        /// <summary>
        /// Constructor for BehaviourSteps that have a fixed duration and move along a spline
        /// If the spline parameter is null, the execution will be created as it was the constructor with just 3 parameters, step, bc and duration.
        /// </summary>
        /// <param name="step">the BehaviourStep that this execution will represent</param>
        /// <param name="bc">The BehaviourController that is calling this execution</param>
        /// <param name="duration">The amount of time this BehaviourStep will take to finish</param>
        /// <param name="spline">The spline the animal should follow while doing this BehaviourStep</param>
        public BehaviourExecution(BehaviourStep step, BehaviourController bc, float duration = 0, Spline spline = null, Vector3? storedPosition = null)
        {
            // With duration and spline left at their defaults this behaves like the first
            // constructor: duration 0 and no movement.
            this.step = step;
            this.duration = duration;
            if (spline != null)
            {
                this.curveMovement = new CurveMovementTracker(spline);
                this.hasMovement = true;
            }

            // Assigning a null Vector3? would make no difference, so this check only skips a
            // no-op.
            if (storedPosition != null)
            {
                this.storedPosition = storedPosition;
            }
        }

        /// <summary>
        /// Constructor for behaviourSteps that use the default code 1 or 2
        /// The spline needed for this BehaviourStep is determined by the BehaviourController, depending to the value of currentlyTurning
        /// </summary>
        /// <param name="step">the BehaviourStep that this execution will represent</param>
        /// <param name="bc">The BehaviourController that is calling this execution</param>
        /// <param name="duration">The time the animal will take to finish this BehaviourStep</param>
        /// <param name="spline">The spline the animal will be moving along while doing this Behaviour</param>
        /// <param name="turningLeft">Value that represents if the animal is currently turning left or not</param>
        public BehaviourExecution(BehaviourStep step, BehaviourController bc, float duration, Spline spline, bool turningLeft)
        {
            this.step = step;
            this.duration = duration;
            if (spline != null)
            {
                this.curveMovement = new CurveMovementTracker(spline);
                this.hasMovement = true;
            }

            // Unlike the other constructors, a null spline still records the turn direction, so
            // turningLeft can be true while hasMovement is false.
            this.turningLeft = turningLeft;
        }

        /// <summary>
        /// Constructor for behaviourSteps that have a fixed duration and move along a spline
        /// If the spline parameter is null, the execution will be created as it was the constructor with just 3 parameters, step, bc and duration.
        /// </summary>
        /// <param name="step">the BehaviourStep that this execution will represent</param>
        /// <param name="bc">The BehaviourController that is calling this execution</param>
        /// <param name="duration">The amount of time this BehaviourStep will take to finish</param>
        /// <param name="spline">The spline the animal should follow while doing this BehaviourStep</param>
        public BehaviourExecution(BehaviourStep step, BehaviourController bc, AnimalInteractionSlot interactionSlot, float duration = 0, Spline spline = null)
        {
            this.step = step;
            this.duration = duration;
            if (spline != null)
            {
                this.curveMovement = new CurveMovementTracker(spline);
                this.hasMovement = true;
            }

            // The slot is stored even when it is null, and whether a spline is present has no
            // effect on it.
            this.interactionSlot = interactionSlot;
        }
    }

    /// <summary>
    /// Holds a spline together with its end point, worked out once when the tracker is created.
    /// </summary>
    public class CurveMovementTracker
    {
        public Spline spline;       // Spline that the animal is traveling along
        public Vector3 endPos;      // End of the spline, which is also the end of the jump 

        public CurveMovementTracker(Spline spline)
        {
            this.spline = spline;
            // This needs a non-null spline. Every constructor above checks for null before
            // creating a tracker.
            this.endPos = spline.EvaluateEndPosition();
        }
    }
}
