using System.Collections.Generic;
using UnityEngine;

namespace Utils.Timelapse
{
    /// <summary>
    /// Holds the shots of the session's timelapse, in the order they were taken, for the
    /// timelapse player. StopTimelapse ends the recording; the shots stay.
    /// </summary>
    public class Timelapser : MonoSingleton<Timelapser>
    {
        private readonly List<Texture2D> _timelapseShots = new List<Texture2D>();

        private bool _recording = true;

        public List<Texture2D> TimelapseShots => _timelapseShots;

        public void StopTimelapse()
        {
            _recording = false;
        }
    }
}
