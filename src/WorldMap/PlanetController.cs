/*
 * Spins a world-map planet around its vertical axis from mouse drags and arrow or A/D keys, with
 * release inertia and deceleration, and picks map regions by raycasting the cursor and reading a
 * region index from the red channel of an index texture. Each frame, Update clears the per-frame
 * mission-hover flag, runs HighlightUpdate (hover outline, click select or deselect, prerequisite
 * arcs) and then RotationUpdate, which reads that flag so a click on a mission region does not
 * also start a drag. Region indices go to shaders as global ints, with -1 meaning none. Public
 * methods let other scripts tween the planet toward a location and push greenery and clean-ocean
 * changes into the climate and ocean textures through compute kernels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Febucci.UI;
using Framework;
using Global;
using Model;
using Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.InputSystem;
using Random = UnityEngine.Random;
using UnityEngine.InputSystem.Controls;
using Framework;
using static UnityEngine.InputSystem.Controls.TouchPhaseControl;
using System.Linq;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;
using Vector2 = UnityEngine.Vector2;
using Mathf = UnityEngine.Mathf;


namespace WorldMap
{
    /// <summary>
    /// All rotation acts on this object's own transform, and Awake expects a MeshRenderer here
    /// whose shared material holds the biome threshold floats.
    /// </summary>
    public class PlanetController : MonoSingleton<PlanetController>
    {
        /// <summary>
        /// Cap on the absolute value of _rotationSpeed, in degrees per second, because
        /// RotationUpdate hands Rotate the speed times deltaTime.
        /// </summary>
        [SerializeField] float maxRotationSpeed;
        /// <summary>
        /// Degrees per second squared added while a turn key is held, multiplied by four when the
        /// key opposes the current spin.
        /// </summary>
        [SerializeField] float accelerationForKeys;
        /// <summary>
        /// Turns horizontal mouse travel, measured in screen heights, into degrees; with a factor
        /// of 180, a drag of half the screen height turns the planet 90 degrees.
        /// </summary>
        [SerializeField] float draggingMoveFactor;
        /// <summary>
        /// Scales the averaged drag velocity into the spin speed given on release, with the sign
        /// flipped to match the drag direction.
        /// </summary>
        [SerializeField] float draggingIntertiaFactor;
        /// <summary>
        /// Length in seconds of the drag-velocity window, and also the divisor that turns the
        /// summed per-frame deltas into degrees per second.
        /// </summary>
        [SerializeField] float draggingVelocityHistoryTime;
        /// <summary>
        /// Degrees per second squared taken off the spin toward zero on frames with no manual
        /// input.
        /// </summary>
        [SerializeField] float deacceleration;
        /// <summary>
        /// Largest longitude angle between a target and the camera that AirshipMoveStart leaves
        /// alone before turning the planet.
        /// </summary>
        [SerializeField] float airshipMoveAngleMax;

        [Header("Audio")]
        [SerializeField] SoundManager.EffectSoundBank missionHover;
        [SerializeField] SoundManager.EffectSoundBank missionClick;
        [SerializeField] SoundManager.EffectSoundBank arcSound;

        [Header("Debug Input")]
        [SerializeField] WorldMapTextureGenerator textureGenerator;
        /// <summary>
        /// Set from outside; InfoUpdate samples heightMap and climateParamsMap, and SetGreenery
        /// overwrites climateParamsMap through ReadPixels, so it needs to be a readable texture
        /// covering 2048 by 1024.
        /// </summary>
        [NonSerialized] public Texture2D heightMap;
        [NonSerialized] public Texture2D climateParamsMap;
        /// <summary>
        /// Read on the CPU by the hover raycast and bound on the GPU by both compute kernels as
        /// IndexTextureRead.
        /// </summary>
        [NonSerialized] public Texture2D indexMap;

        /// <summary>
        /// Its _HighlightCol alpha carries the hover fade, and _SelectedBrightness carries the
        /// selection flash.
        /// </summary>
        [SerializeField] Material regionOutlineMaterial;
        /// <summary>
        /// Must contain the MakeGreen and WriteToOcean kernels used by SetGreenery and
        /// AddCleanOcean.
        /// </summary>
        [SerializeField] ComputeShader computeShader;

        [SerializeField] WorldMap.UiHelpers.MissionInfoPopup missionInfoPopup;

        [SerializeField, ColorUsage(false, true)] Color lockedHoverOutlineColour;
        [SerializeField, ColorUsage(false, true)] Color unlockedHoverOutlineColour;

        /// <summary>
        /// One instance is spawned per uncompleted prerequisite when a locked mission is clicked.
        /// </summary>
        [SerializeField] WorldMapTrail trailPrefab;

        //Greenify Test Values
        private int _testGreeneryIndex = 0;
        /// <summary>
        /// Used by SetGreenAtIndex and RemoveGreenAtIndex; with the defaults both target index 0.
        /// </summary>
        private float _testGreeneryValue = 0;

        /// <summary>
        /// Shared material of the planet mesh, read only for the biome threshold floats in
        /// InfoUpdate.
        /// </summary>
        Material _material;

        /// <summary>
        /// When true, hover and click accept a region even without an interactable mission.
        /// </summary>
        bool _canSelectWater = false;

        /// <summary>
        /// Global shader ids for the hovered and selected region; a value of -1 means no region.
        /// </summary>
        static readonly int HighlightedIndex = Shader.PropertyToID("_HighlightedPlanetIndex");
        static readonly int SelectedIndex = Shader.PropertyToID("_SelectedPlanetIndex");
        /// <summary>
        /// Last index seen under the cursor; a change restarts the hover fade from zero.
        /// </summary>
        int _prevIndex = -1;
        /// <summary>
        /// Last index that played the hover sound, so moving from a region onto water and back onto
        /// the same region does not replay it.
        /// </summary>
        private int _previousHoverIndex;

        static readonly int HighlightOpacity = Shader.PropertyToID("_HighlightOpacity");
        /// <summary>
        /// Fades from 0 to 1 over about a sixth of a second while the same interactable region
        /// stays hovered.
        /// </summary>
        private float _highlightOpacity = 0f;
        static readonly int HighlightCol = Shader.PropertyToID("_HighlightCol");
        /// <summary>
        /// Set to 16 on selection and eased back toward 1 each frame, giving a brief bright flash
        /// on the selected outline.
        /// </summary>
        private float _selectionBrightness = 1f;


        /// <summary>
        /// When false, RotationUpdate does nothing and HighlightUpdate clears the hover outline and
        /// skips clicks.
        /// </summary>
        public bool Interactable
        {
            get;
            set;
        }

        /// <summary>
        /// Input is ignored for as long as the pause menu is shown.
        /// </summary>
        public bool CanProcessInput =>
            !MonoSingleton<Menus.PauseMenu>.Instance.IsShown;


        /// <summary>
        /// Index of the selected region, or -1 when nothing is selected.
        /// </summary>
        private int _selectedIndex;

        //Variable used to stop the outine from being deselected when hitting an arc
        private bool _mouseOverMissionThisFrame;

        public override void Awake()
        {
            base.Awake();

            _material = GetComponent<MeshRenderer>().sharedMaterial;

            Interactable = true;
        }

        /// <summary>
        /// Pushes -1 into both shader globals so no stale hover or selection outline shows at scene
        /// start.
        /// </summary>
        void Start()
        {
            _selectedIndex = -1;
            Shader.SetGlobalInt(SelectedIndex, _selectedIndex);
            Shader.SetGlobalInt(HighlightedIndex, -1);
        }

        /// <summary>
        /// Order matters: the flag is cleared first, HighlightUpdate sets it when the cursor is
        /// over an interactable region, and RotationUpdate then uses it to refuse starting a
        /// left-button drag.
        /// </summary>
        void Update()
        {
            _mouseOverMissionThisFrame = false;

            HighlightUpdate();

            RotationUpdate();
        }
        /// <summary>
        /// Spin in degrees per second about the planet's up axis; drag release, turn keys and
        /// deceleration all feed into it.
        /// </summary>
        private float _rotationSpeed;

        private bool _mouseDownDragging = false;
        /// <summary>
        /// Cursor X at the moment of the press; the drag angle is measured from here rather than
        /// accumulated frame by frame.
        /// </summary>
        private float _mouseDownX = 0;
        private float _mousePlanetY;
        private float _mouseLastFrameX;
        /// <summary>
        /// Pairs of (Time.time, per-frame drag velocity), pruned to the last
        /// draggingVelocityHistoryTime seconds.
        /// </summary>
        private List<KeyValuePair<float, float>> _mouseDragVelocityHistory;

        /// <summary>
        /// Handles drag start, drag following, release inertia, key acceleration and deceleration
        /// in that order, then clamps and applies the spin.
        /// </summary>
        void RotationUpdate()
        {
            if (!Interactable)
                return;

            // Set whenever the user is steering this frame; it cancels any airship tween and skips
            // deceleration.
            bool ignoreAirshipMove = false;
            float mousePosX = Mouse.current.position.ReadValue().x;

            if (CanProcessInput)
            {
                // A middle press always starts a drag, while a left press does so only when the
                // cursor is over neither an interactable region nor UI, so left-clicking a mission
                // selects it instead of grabbing the planet.
                if (Mouse.current.middleButton.wasPressedThisFrame
                    || (Mouse.current.leftButton.wasPressedThisFrame && !_mouseOverMissionThisFrame && !IsOverUI(Mouse.current.position.ReadValue())))
                {
                    _mouseDownDragging = true;
                    _mouseDownX = mousePosX;
                    // Yaw at the press; each dragging frame rebuilds the rotation from this value
                    // minus the drag angle.
                    _mousePlanetY = transform.rotation.eulerAngles.y;
                    _mouseDragVelocityHistory = new List<KeyValuePair<float, float>>();
                    _mouseLastFrameX = mousePosX;
                    // Zeroing the speed means grabbing a spinning planet stops it dead.
                    _rotationSpeed = 0;
                    ignoreAirshipMove = true;
                }
            }

            if (_mouseDownDragging)
            {
                //Clear out any old velocity entries
                float minTime = Time.time - draggingVelocityHistoryTime;
                while (_mouseDragVelocityHistory.Count > 0 && _mouseDragVelocityHistory[0].Key < minTime)
                {
                    _mouseDragVelocityHistory.RemoveAt(0);
                }

                // Per-frame delta in degrees; on the press frame it is zero because
                // _mouseLastFrameX was just set to the current X.
                float velocity = draggingMoveFactor * (mousePosX - _mouseLastFrameX) / Screen.height;
                _mouseDragVelocityHistory.Add(new KeyValuePair<float, float>(Time.time, velocity));
                _mouseLastFrameX = mousePosX;
                if (Mouse.current.middleButton.isPressed || Mouse.current.leftButton.isPressed)
                {
                    //Still dragging
                    float theta = draggingMoveFactor * (mousePosX - _mouseDownX) / Screen.height;
                    // Building from Euler(0, y, 0) also clears any X or Z tilt left by a tween.
                    transform.rotation = Quaternion.Euler(0, _mousePlanetY - theta, 0);
                    ignoreAirshipMove = true;
                }
                else if (_mouseDownDragging)
                {
                    //Just stopped dragging
                    _mouseDownDragging = false;
                    // Summing the per-frame deltas inside the window and dividing by its length
                    // gives degrees per second: deltas summing to 10 over a 0.2 second window give
                    // 50, and with an inertia factor of 1 the spin becomes -50; a planet held
                    // still for longer than the window before release gets no spin.
                    float averageVelocity = 0;
                    foreach (var keyValuePair in _mouseDragVelocityHistory)
                    {
                        averageVelocity += keyValuePair.Value;
                    }
                    averageVelocity /= draggingVelocityHistoryTime;
                    _rotationSpeed = -draggingIntertiaFactor * averageVelocity;
                }
            }

            //Medium speed: accelerate linearly
            if (Keyboard.current.leftArrowKey.isPressed || Keyboard.current.aKey.isPressed)
            {
                //Fast turn around
                if (_rotationSpeed > 0) _rotationSpeed -= accelerationForKeys * 4 * Time.deltaTime;
                else _rotationSpeed -= accelerationForKeys * Time.deltaTime;
                ignoreAirshipMove = true;
            }
            else if (Keyboard.current.rightArrowKey.isPressed || Keyboard.current.dKey.isPressed)
            {
                //Fast turn around
                if (_rotationSpeed < 0) _rotationSpeed += accelerationForKeys * 4 * Time.deltaTime;
                else _rotationSpeed += accelerationForKeys * Time.deltaTime;
                ignoreAirshipMove = true;
            }

            // While steering, the airship tween is killed so it does not fight the user.
            if (ignoreAirshipMove)
            {
                //Currently controlling planet manually, stop any auto moving
                AirshipMoveStop();
            }
            else
            {
                //High speed: decelerate linearly
                float change = Mathf.Sign(_rotationSpeed) * deacceleration * Time.deltaTime;
                if (Mathf.Abs(_rotationSpeed) > Mathf.Abs(change)) _rotationSpeed -= change;
                else _rotationSpeed = 0;
            }

            //Clamp to max speed
            _rotationSpeed = Mathf.Clamp(_rotationSpeed, -maxRotationSpeed, maxRotationSpeed);
            //Actually perform the rotation
            transform.Rotate(Vector3.up, _rotationSpeed * Time.deltaTime);
        }

        //For making the airship move to and align on location
        float GetLongitudinalAngleRelativeToCamera(Vector3 position)
        {
            // Returns a signed angle in degrees, in the range -180 to 180 about world up, from the
            // position's direction to the camera's direction seen from the world origin.
            return Vector3.SignedAngle(
                position.WithY(0),
                MonoSingleton<WorldMapSceneHandler>.Instance.MainCamera.transform.position.normalized,
                Vector3.up);
        }

        //Makes the world map spin to the target location
        Tween _airshipMoveTween;
        /// <summary>
        /// Turns the planet only when the destination lies more than airshipMoveAngleMax from the
        /// camera longitude, and then only by the excess; with a maximum of 30 and an angle of 50,
        /// yaw is tweened by 20 degrees in the angle's sign over moveDuration.
        /// </summary>
        public void AirshipMoveStart(Vector3 posStart, Vector3 posEnd, float moveDuration)
        {
            AirshipMoveStop();

            float longitudinalAngle = GetLongitudinalAngleRelativeToCamera(posEnd);
            if (Mathf.Abs(longitudinalAngle) > airshipMoveAngleMax)
            {
                float dirSgn = Mathf.Sign(longitudinalAngle);
                float amount = Mathf.Abs(longitudinalAngle) - airshipMoveAngleMax;

                Vector3 e = transform.rotation.eulerAngles;

                // Clears the spin so leftover inertia does not add to the tween.
                _rotationSpeed = 0;
                // The target Euler has zero X and Z, so tilt is removed too; OnComplete drops the
                // reference so a later stop does not act on a finished tween.
                _airshipMoveTween = transform.DORotate(Vector3.up * (e.y + dirSgn * amount), moveDuration).OnComplete(() => { _airshipMoveTween = null; });
            }
        }

        public void AirshipMoveStop()
        {
            if (_airshipMoveTween != null)
            {
                // Kill(false) leaves the planet wherever the tween had reached, without jumping to
                // the end.
                _airshipMoveTween.Kill(false);
                _airshipMoveTween = null;
            }
        }

        /// <summary>
        /// Returns at once while the cursor is over UI, leaving the previous hover state in place
        /// and skipping every click in this method, right-click deselection included.
        /// </summary>
        void HighlightUpdate()
        { 
            if (IsOverUI(Mouse.current.position.ReadValue()))
                return;

            if (!Interactable)
            {
                Shader.SetGlobalInt(HighlightedIndex, -1);
                return;
            }

            //Animate the selection outline
            _selectionBrightness += Mathf.Clamp((1f - _selectionBrightness) * Time.deltaTime * 8f, -1f, 1f);

            //Determine which missions the mouse is over
            if (CanProcessInput && Physics.Raycast(Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue()), out RaycastHit hit))
            {
                var textureCoords = hit.textureCoord;
                var indexTexture = indexMap;
                // The red channel times 255, truncated, gives an index from 0 to 255; a red of 0.5
                // becomes 127.
                var indexValue = (int)(indexTexture.GetPixel(
                    (int)(textureCoords.x * indexTexture.width),
                    (int)(textureCoords.y * indexTexture.height)).r * 255);
                var mission = textureGenerator.GetMissionFromIndex(indexValue);
                //Is the index new
                if (indexValue != _prevIndex)
                {
                    _prevIndex = indexValue;
                    _highlightOpacity = 0;

                    //AUDIO: When hovering a different country
                    if (indexValue != -1 && mission && mission.isInteractable && _previousHoverIndex != indexValue)
                    {
                        _previousHoverIndex = indexValue;
                        missionHover.Play();
                    }
                }
                //Don't show an outline for any mission not currently unlocked
                if ((mission && mission.isInteractable) || _canSelectWater)
                {
                    Shader.SetGlobalInt(HighlightedIndex, indexValue);

                    _highlightOpacity = Mathf.Clamp01(_highlightOpacity + Time.deltaTime * 6);

                    // Locked or non-interactable regions get the locked colour; only the alpha is
                    // replaced later from the fade.
                    var col = mission.isLocked || !mission.isInteractable ?
                        lockedHoverOutlineColour : unlockedHoverOutlineColour;
                    regionOutlineMaterial.SetColor("_HighlightCol", col);

                    // Tells RotationUpdate later this frame not to treat a left press here as a
                    // drag.
                    _mouseOverMissionThisFrame = true;
                }
                else
                {
                    //Disable the outline
                    Shader.SetGlobalInt(HighlightedIndex, -1);

                    _highlightOpacity = 0;
                }
            }
            else
            {
                //Disable the outline
                Shader.SetGlobalInt(HighlightedIndex, -1);
                _highlightOpacity = 0;
            }
            // Writes the fade into the outline colour's alpha while keeping the RGB chosen above.
            var col2 = regionOutlineMaterial.GetColor(HighlightCol);
            col2.a = _highlightOpacity;
            regionOutlineMaterial.SetColor(HighlightCol, col2);

            //Determine if they are left clicking on any of the missions
            if (CanProcessInput && Mouse.current.leftButton.wasPressedThisFrame)
            {
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue()), out RaycastHit clickHit))
                {
                    var textureCoords = clickHit.textureCoord;
                    // The click path samples the texture returned by
                    // textureGenerator.GetIndexTexture(), while the hover path samples indexMap.
                    var indexTexture = textureGenerator.GetIndexTexture();

                    var indexValue = (int)(indexTexture.GetPixel(
                        (int)(textureCoords.x * indexTexture.width),
                        (int)(textureCoords.y * indexTexture.height)).r * 255);

                    var mission = textureGenerator.GetMissionFromIndex(indexValue);
                    // Selecting runs before the arc check, so a locked but interactable mission is
                    // both selected and given arcs.
                    if ((mission && mission.isInteractable) || _canSelectWater)
                    {
                        SelectMission(mission);
                    }
                    else
                    {
                        //Deselect
                        DeselectMission();
                    }

                    if (mission && mission.isLocked && mission.isInteractable)
                    {
                        //Draw arcs from prereq missions that are not yet completed
                        bool createdTrail = false;
                        // Only prerequisites missing from the profile's completed set get an arc;
                        // the arc sound plays once however many are drawn.
                        foreach (Mission prereq in MonoSingleton<CampaignStateManager>.Instance.campaignData.GetMissionRequirements(mission.Mission))
                        {
                            if (!MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.completedMissions.Contains(prereq))
                            {
                                // Parented to the planet so the arc turns with it.
                                var trail = Instantiate(trailPrefab, transform);
                                trail.CreateArc(MonoSingleton<WorldMapSelectionHandler>.Instance.GetMissionPosition(prereq), mission.GetTerritoryPosition(), mission);
                                createdTrail = true;
                            }
                        }
                        if (createdTrail) arcSound.Play();
                    }
                }
                else if (!IsOverUI(Mouse.current.position.ReadValue()))
                {
                    //Deselect
                    DeselectMission();
                }
            }

            if (CanProcessInput && Mouse.current.rightButton.wasPressedThisFrame)
            {
                //Deselect
                DeselectMission();
            }

            // Pushed every frame so the decaying flash reaches the outline shader.
            regionOutlineMaterial.SetFloat("_SelectedBrightness", _selectionBrightness);
        }

        /// <summary>
        /// Pushes the region index to the shader, restarts the brightness flash at 16, then lets
        /// the mission run its own selection and plays the click sound.
        /// </summary>
        public void SelectMission(WorldMapMission mission)
        {
            int index = textureGenerator.GetIndexFromMission(mission.Mission);

            Shader.SetGlobalInt(SelectedIndex, index);
            _selectedIndex = index;
            _selectionBrightness = 16;

            mission.Select();

            //AUDIO: On selecting a mission region
            missionClick.Play();
        }

        /// <summary>
        /// Clears the selected index in the shader and in this object and hides the info popup.
        /// </summary>
        void DeselectMission()
        {
            Shader.SetGlobalInt(SelectedIndex, -1);
            _selectedIndex = -1;
            missionInfoPopup.Hide();
        }

        /// <summary>
        /// Casts from 6 units out along the position's direction back toward the origin, 6 units
        /// long, on the Highlight layer only; for (0,0,3) the ray starts at (0,0,6). A hit with an
        /// index above 0 counts as land, so index 0 and a miss both return false.
        /// </summary>
        public bool IsOverLand(Vector3 position)
        {
            var ray = new Ray(position.normalized * 6f, -position.normalized);
            //Cast a ray from above the position inwards to the terrain
            if (!Physics.Raycast(ray, out RaycastHit hit, 6f, UnityEngine.LayerMask.GetMask("Highlight")))
            {
                //No terrain under position, return false
                return false;
            }
            var textureCoords = hit.textureCoord;
            var indexTexture = textureGenerator.GetIndexTexture();
            var indexValue = (int)(indexTexture.GetPixel(
                (int)(textureCoords.x * indexTexture.width),
                (int)(textureCoords.y * indexTexture.height)).r * 255);

            //Use the index texture to see if there is a region underneath
            return indexValue > 0;
        }

        private GraphicRaycaster _graphicRaycaster;
        private EventSystem _eventSystem;
        private List<RaycastResult> _raycastResults;

        //Function to test whether the mouse is clicking onto or off of the World Map
        public bool IsOverUI(Vector2 screenPosition)
        {
            //Cache the raycaster, event system and result list
            if (!_graphicRaycaster)
            {
                _graphicRaycaster = MonoSingleton<WorldMapSceneHandler>.Instance.mainCanvas.GetComponent<GraphicRaycaster>();
            }
            if (!_eventSystem)
            {
                _eventSystem = FindObjectOfType<EventSystem>();
            }
            if (_raycastResults == null)
            {
                _raycastResults = new List<RaycastResult>();
            }

            //Set up the new Pointer Event
            PointerEventData pointerEventData = new PointerEventData(_eventSystem);

            //Set the Pointer Event Position to that of the mouse position
            pointerEventData.position = screenPosition;

            // The cached list is reused, so it is cleared before each raycast.
            _raycastResults.Clear();

            //Raycast using the Graphics Raycaster and mouse click position
            _graphicRaycaster.Raycast(pointerEventData, _raycastResults);

            return _raycastResults.Count > 0;
        }
        /// <summary>
        /// FromToRotation turns the target's direction onto -Z, and multiplying it on the left
        /// applies that turn in world space on top of the current rotation; the result is tweened
        /// with ease in-out.
        /// </summary>
        public void RotateToShowLocation(Vector3 target, float duration)
        {
            Quaternion rot = Quaternion.FromToRotation(target.normalized, -Vector3.forward) * transform.rotation;
            transform.DORotateQuaternion(rot,duration).SetEase(Ease.InOutQuad);
        }

        /// <summary>
        /// Snaps straight to the aligning rotation, then tweens X and Z back to zero, keeping only
        /// its yaw so the planet ends upright with the target's longitude toward -Z.
        /// </summary>
        public void RotateToNeutralRotation(Vector3 target, float duration)
        {
            Quaternion rot = Quaternion.FromToRotation(target.normalized, -Vector3.forward) * transform.rotation;
            transform.rotation = rot;
            Vector3 eulersTarget = transform.rotation.eulerAngles;
            eulersTarget.x = 0;
            eulersTarget.z = 0;
            transform.DORotate(eulersTarget, duration).SetEase(Ease.InOutQuad);
        }

        public void RotateToAngleImmediate(Vector3 angle)
        {
            transform.rotation = Quaternion.Euler(angle);
        }

        /// <summary>
        /// Debug helper: on a left click over the planet it logs the texture coordinate, raw height
        /// and climate values, their levels and a biome name derived from the material thresholds.
        /// </summary>
        void InfoUpdate()
        {
            if (CanProcessInput && Mouse.current.leftButton.wasPressedThisFrame)
            {
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue()), out RaycastHit hit))
                {
                    var textureCoords = hit.textureCoord;

                    var heightValue = heightMap.GetPixel(
                        (int)(textureCoords.x * heightMap.width),
                        (int)(textureCoords.y * heightMap.height)).r;

                    // The climate sample uses the height map's width and height to pick its pixel.
                    var climateParamVal = climateParamsMap.GetPixel(
                        (int)(textureCoords.x * heightMap.width),
                        (int)(textureCoords.y * heightMap.height));
                    // Channel layout read here: red is temperature, green is greenery, blue is
                    // humidity.
                    float greeneryValue = climateParamVal.g;
                    float temperatureValue = climateParamVal.r;
                    float humidityValue = climateParamVal.b;

                    float waterLevel = _material.GetFloat("_WaterLevel");
                    float highElevation = _material.GetFloat("_HighElevation");
                    float lowTemperature = _material.GetFloat("_LowTemperature");
                    float highTemperature = _material.GetFloat("_HighTemperature");
                    float lowHumidity = _material.GetFloat("_LowHumidity");
                    float highHumidity = _material.GetFloat("_HighHumidity");
                    float greeneryCutoff = _material.GetFloat("_GreeneryCutoff");

                    // Elevation is Low below the water level, High above _HighElevation, Medium
                    // otherwise; temperature and humidity use their low and high thresholds the
                    // same way.
                    Level elevationLevel = Level.Medium;
                    if (heightValue < waterLevel) elevationLevel = Level.Low;
                    else if (heightValue > highElevation) elevationLevel = Level.High;

                    // Greenery counts as High when its value is below _GreeneryCutoff and Low
                    // otherwise.
                    Level greeneryLevel = Level.Low;
                    if (greeneryValue < greeneryCutoff) greeneryLevel = Level.High;

                    Level temperatureLevel = Level.Medium;
                    if (temperatureValue < lowTemperature) temperatureLevel = Level.Low;
                    else if (temperatureValue > highTemperature) temperatureLevel = Level.High;

                    Level humidityLevel = Level.Medium;
                    if (climateParamVal.b < lowHumidity) humidityLevel = Level.Low;
                    else if (climateParamVal.b > highHumidity) humidityLevel = Level.High;

                    // Low greenery picks among dirty ocean, dirty snow and wasteland; otherwise
                    // height, then humidity, then temperature choose; for example mid height, mid
                    // humidity and temperature above the high threshold gives forest (tropical).
                    string biomeString = "";
                    if (greeneryLevel == Level.Low)
                    {
                        //Dirty snow & dirty ocean & wasteland
                        if (heightValue < waterLevel) biomeString = "dirty ocean";
                        else if (temperatureValue < lowTemperature && heightValue > highElevation) biomeString = "dirty snow";
                        else biomeString = "wasteland";
                    }
                    else
                    {
                        if (heightValue < waterLevel) biomeString = "ocean";
                        else if (heightValue > highElevation)
                        {
                            //Snow & rock
                            if (humidityValue < lowHumidity)
                            {
                                if (temperatureValue < lowTemperature) biomeString = "rock";
                                else if (temperatureValue > highTemperature) biomeString = "rock";
                                else biomeString = "rock";
                            }
                            else if (humidityValue > highHumidity)
                            {
                                if (temperatureValue < lowTemperature) biomeString = "snow";
                                else if (temperatureValue > highTemperature) biomeString = "tundra";
                                else biomeString = "snow";
                            }
                            else
                            {
                                if (temperatureValue < lowTemperature) biomeString = "snow";
                                else if (temperatureValue > highTemperature) biomeString = "tundra";
                                else biomeString = "tundra";
                            }
                        }
                        else
                        {
                            //Deserts & savannah & grassland & temperate & wetlands & forest
                            if (humidityValue < lowHumidity)
                            {
                                if (temperatureValue < lowTemperature) biomeString = "desert";
                                else if (temperatureValue > highTemperature) biomeString = "desert";
                                else biomeString = "beach";
                            }
                            else if (humidityValue > highHumidity)
                            {
                                if (temperatureValue < lowTemperature) biomeString = "forest (boreal?)";
                                else if (temperatureValue > highTemperature) biomeString = "forest (tropical?)";
                                else biomeString = "wetland";
                            }
                            else
                            {
                                if (temperatureValue < lowTemperature) biomeString = "grassland";
                                else if (temperatureValue > highTemperature) biomeString = "forest (tropical)";
                                else biomeString = "forest (temperate)";
                            }
                        }
                    }

                    Debug.Log($"Coordinate: ({textureCoords.x},{textureCoords.y}) ({biomeString})" +
                        $"\n  Elevation: {heightValue} ({elevationLevel})" +
                        $"\n  Greenery: {greeneryValue} ({greeneryLevel})" +
                        $"\n  Temperature: {temperatureValue} ({temperatureLevel})" +
                        $"\n  Humidity: {humidityValue} ({humidityLevel})");
                }
            } 
        }

        private enum Level
        {
            Low, Medium, High
        }

        /// <summary>
        /// Applies the test index and value immediately; with the defaults this writes 0 greenery
        /// to index 0.
        /// </summary>
        public void SetGreenAtIndex()
        {
            SetMapGreenery(_testGreeneryIndex, _testGreeneryValue, true);
        }

        public void RemoveGreenAtIndex()
        {
            SetMapGreenery(_testGreeneryIndex, 0, true);
        }

        /// <summary>
        /// Maps the mission to its region index through the texture generator, then uses the index
        /// overload.
        /// </summary>
        public void SetMapGreenery(Mission mission, float greenValue, bool immediate)
        {
            SetMapGreenery(textureGenerator.GetIndexFromMission(mission), greenValue, immediate);
        }

        /// <summary>
        /// Immediate applies the final value in one compute pass; otherwise a coroutine ramps it up
        /// over about two seconds.
        /// </summary>
        public void SetMapGreenery(int index, float greenValue, bool immediate)
        {
            if (immediate)
            {
                SetGreenery(index, greenValue);
            }
            else
            {
                StartCoroutine(GreenifyRoutine(index, greenValue));
                Debug.Log("Trigger greenify routine");
            }
        }

        /// <summary>
        /// ticker grows by half of deltaTime per frame, so the ramp lasts about two seconds, one
        /// compute pass per frame; the final call sets the exact value, and a value of 0.5 or more
        /// also marks the region's ocean clean.
        /// </summary>
        IEnumerator GreenifyRoutine(int index, float greenValue)
        {
            float ticker = 0;
            while (ticker < 1)
            {
                ticker += Time.deltaTime * 0.5f;
                SetGreenery(index, ticker * greenValue);
                yield return null;
            }
            SetGreenery(index, greenValue);

            if (greenValue >= 0.5f)
            {
                AddCleanOcean(index);
            }
        }

        /// <summary>
        /// Runs MakeGreen over a 2048 by 1024 temporary render texture, reading the index and
        /// current climate maps, then copies the result back into climateParamsMap on the CPU and
        /// uploads it with Apply.
        /// </summary>
        void SetGreenery(int mapIndex, float greenAmount)
        {
            int width = 2048;
            int height = 1024;

            RenderTexture tempRT = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            // The compute shader writes into this texture, which needs random write enabled before
            // Create.
            tempRT.enableRandomWrite = true;
            tempRT.Create();

            int kernelIndex = computeShader.FindKernel("MakeGreen");
            computeShader.SetTexture(kernelIndex, "ClimateTexture", tempRT);
            computeShader.SetTexture(kernelIndex, "IndexTextureRead", indexMap);
            computeShader.SetTexture(kernelIndex, "ClimateTextureRead", climateParamsMap);
            computeShader.SetInt("affectedIndex", mapIndex);
            computeShader.SetFloat("greenAmount", greenAmount);
            // 2048/8 by 1024/8 gives 256 by 128 thread groups.
            computeShader.Dispatch(kernelIndex, width / 8, height / 8, 1);

            // ReadPixels copies from the active render texture, so the temporary one is made
            // active before the copy.
            RenderTexture.active = tempRT;
            climateParamsMap.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            climateParamsMap.Apply();
            RenderTexture.ReleaseTemporary(tempRT);

        }

        public void UpdateOceanImmediately()
        {
            textureGenerator.CreateOceanMapSnapshot();
        }

        public void UpdateSelectionOutlines()
        {
            textureGenerator.UpdateOutlines();
        }

        /// <summary>
        /// Runs WriteToOcean over the same 2048 by 1024 grid, writing the region given by index
        /// into the generator's OceanMapNew, then asks the generator to animate the ocean map.
        /// </summary>
        public void AddCleanOcean(int index)
        {
            int width = 2048;
            int height = 1024;
            
            int kernelIndex = computeShader.FindKernel("WriteToOcean");
            computeShader.SetTexture(kernelIndex, "IndexTextureRead", indexMap);
            computeShader.SetTexture(kernelIndex, "OceanTexture", textureGenerator.OceanMapNew);
            computeShader.SetInt("affectedIndex", index);
            computeShader.Dispatch(kernelIndex, width / 8, height / 8, 1);

            textureGenerator.AnimateOceanMap();
        }
    }
}
