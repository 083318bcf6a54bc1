/*
 * Pooled object that shows one randomly chosen, randomly coloured leaf on a child offset from its
 * pivot, faces the camera with some jitter, and tumbles around its own direction of travel each
 * frame. Start picks the leaf, colour, spin speed and scale once. Reset re-randomises only the
 * offset distance and facing and restarts the timer.
 */
using BitCode.Pooling;
using Framework;
using UnityEngine;

namespace View.Effects
{
    public class RotatingFlyingObject : MonoBehaviour, IPoolable
    {
        [SerializeField] private Transform rotatableObject;

        [SerializeField] private float _minRotationSpeed;
        [SerializeField] private float _maxRotationSpeed;

        private Vector3 _prevPos;
        private float _startingX;
        private float _dT = 0;
        private float _rotationSpeed;
        [SerializeField] private bool moveInwards;

        [SerializeField] private GameObject[] _potentialLeaves;
        [SerializeField] private Color[] _possibleColours;

        [SerializeField] private float _minLocalDistance;
        [SerializeField] private float _maxLocalDistance;

        [SerializeField] private float _minScale;
        [SerializeField] private float _maxScale;

        private Camera _camera;

        public IPool Owner { get; set; }

        private void Awake()
        {
            // Uses the first active Camera found; Start and Reset aim the object at it.
            _camera = FindObjectOfType<Camera>();
        }

        private void Start()
        {
            // turn on an active random leaf with a random colour
            
            var activeLeaf = _potentialLeaves[Random.Range(0, _potentialLeaves.Length)];
            
            activeLeaf.SetActive(true);


            var p = new MaterialPropertyBlock();
            // A property block sets the colour on this renderer only, without creating a new
            // material instance.
            p.SetColor("_Color", _possibleColours[Random.Range(0, _possibleColours.Length)]);


            activeLeaf.GetComponent<Renderer>().SetPropertyBlock(p);
            
            
            _rotationSpeed = Random.Range(_minRotationSpeed, _maxRotationSpeed);
            rotatableObject.SetScale(Random.Range(_minScale, _maxScale));

            _startingX = Random.Range(_minLocalDistance, _maxLocalDistance);
            rotatableObject.localPosition = new Vector3(_startingX, 0, 0);

            transform.LookAt(_camera.transform.position + Random.insideUnitSphere * 0.25f);
            transform.Rotate(transform.forward, Random.Range(0f, 360f));
        }

        private void Update()
        {
            _dT += Time.deltaTime;

            // The rotation axis is the movement since the previous frame; on the first frame
            // _prevPos is still the zero vector, so the axis points away from the world origin.
            var rotAxis = (transform.position - _prevPos).normalized;
            transform.Rotate(rotAxis, _rotationSpeed * Time.deltaTime);

            var localPos = rotatableObject.localPosition;
            // With moveInwards false the child slides from _startingX to 0 over one second, and
            // Lerp clamps once _dT passes 1; with it true the offset stays at _startingX.
            localPos.x = !moveInwards ? Mathf.Lerp(_startingX, 0, _dT / 1) : _startingX;

            rotatableObject.localPosition = localPos;

            _prevPos = transform.position;
        }

        public void Reset()
        {
            _dT = 0;
            _startingX = Random.Range(_minLocalDistance, _maxLocalDistance);
            rotatableObject.localPosition = new Vector3(_startingX, 0, 0);

            transform.LookAt(_camera.transform.position + Random.insideUnitSphere * 0.25f);
            transform.Rotate(transform.forward, Random.Range(0f, 360f));
        }
    }
}
