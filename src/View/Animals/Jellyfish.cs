using System;
using UnityEngine;

namespace View.Animals {
    /// <summary>
    /// Bobs the object back and forth along one random direction through its spawn position, so it
    /// never drifts from where it started.
    /// </summary>
    public class Jellyfish : MonoBehaviour {
        
        [SerializeField]
        private float freq = 1;

        [SerializeField]
        private float scale = 1;
        
        private Vector3 _startPos;
        private Vector3 _dir;

        // Start is called before the first frame update
        void Start() {
            _startPos = transform.position;
            // Normalized so scale alone sets the bob amplitude; a random unit vector gives each
            // instance its own axis.
            _dir = UnityEngine.Random.insideUnitSphere.normalized;
        }

        // Update is called once per frame
        void Update() {
            // Offset along the axis ranges from -scale to +scale; freq is in radians per second,
            // so freq 1 gives one cycle roughly every 6.28 seconds.
            float y = UnityEngine.Mathf.Sin(UnityEngine.Time.time * freq) * scale;
            transform.position = _startPos + _dir * y;
        }
    }
}
