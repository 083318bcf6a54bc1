/*
 * Counts down to the next run of the current timed event, warning once when the countdown drops
 * below the event's warning time and, at zero, running the event and drawing a new random
 * countdown.
 */
using System;
using Data;
using Model.TimedEvents;

namespace Model.State
{
    [Serializable]
    public class TimedEventState
    {
        public float countdown;

        /// <summary>
        /// Not serialized, so after loading nothing counts down until an event is assigned.
        /// </summary>
        [NonSerialized] public TimedEvent timedEvent;

        public bool HasTimedEvent => timedEvent != null;

        public TimedEventState(MissionData missionData)
        {
        }

        TimedEventState()
        {
        }

        public void Update(float dT)
        {
            if (!HasTimedEvent) return;

            countdown -= dT;

            if (countdown < timedEvent.secondsOfWarning && !timedEvent.hasWarned)
            {
                timedEvent.WarnAboutNextEvent();
            }

            if (countdown <= 0) //EXECUTE EVENT!
            {
                timedEvent.ExecuteEvent();
                // The next wait is a fresh random pick from timeBetweenEvents; any overshoot below
                // zero is dropped.
                countdown = timedEvent.timeBetweenEvents.ChooseRandom();
            }
        }

        /// <summary>
        /// The copy shares the same event object, so warning or running it through the copy also
        /// changes the original's event.
        /// </summary>
        public TimedEventState GetProjectionState()
        {
            return new TimedEventState
            {
                timedEvent = timedEvent,
                countdown = countdown
            };
        }
    }
}
