using Framework;

namespace Model.TimedEvents
{
    public abstract class TimedEvent
    {
        /// <summary>The amount of time these disasters can occur (min, max)</summary>
        public FloatRange timeBetweenEvents;
        /// <summary>The amount of warning time given before the event happens</summary>
        public readonly float secondsOfWarning;
        /// <summary>Has the player been warned this is about to happen?</summary>
        public bool hasWarned;
        /// <summary>Text to show in season change event log, if anything</summary>
        public string textKey;

        protected TimedEvent(float secondsOfWarning, FloatRange timeBetweenEvents, string textKey)
        {
            this.secondsOfWarning = secondsOfWarning;
            this.timeBetweenEvents = timeBetweenEvents;
            this.textKey = textKey;
        }

        /// <summary>
        /// Overrides must call base so hasWarned is kept accurate.
        /// </summary>
        public virtual void WarnAboutNextEvent()
        {
            hasWarned = true;
        }

        /// <summary>
        /// Resets the warning so the next cycle can warn again.
        /// </summary>
        public virtual void ExecuteEvent()
        {
            hasWarned = false;
        }
    }
}
