/*
 * Holds the game's sound banks as one inspector-configured asset and plays them on request. Most
 * banks are public fields that callers play directly. Building, tile and animal banks come in
 * serialized config arrays, and OnEnable turns each array into a dictionary keyed by `Model.Type`
 * or `AnimalType`. The Play methods then look sounds up in those dictionaries. Building placement
 * can run coroutines for delayed sounds and leaves each looping idle sound on the `ViewBuilding`,
 * so the building keeps a handle to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Framework;
using Model;
using UnityEngine;
using UnityEngine.Serialization;
using View.Buildings;
using View.Handlers;
using Type = Model.Type;

namespace Data {
[CreateAssetMenu(fileName = "AudioHolder", menuName = "Terra Nil/New Audio Holder")]
public class AudioHolder : ScriptableObjectSingleton<AudioHolder> {
    /// <summary>
    /// Each entry supplies both the placement banks and the idle loop banks for one building type.
    /// A type listed twice makes `Dictionary.Add` throw in OnEnable.
    /// </summary>
    [SerializeField] BuildingSoundbankConfig[] buildingSounds;
    [SerializeField] TileSoundbankConfig[] tileSounds;
    /// <summary>
    /// Kept separate from `tileSounds` and read only by PlayIdealTileSound, so the same type can
    /// have a different sound in each table.
    /// </summary>
    [SerializeField] TileSoundbankConfig[] idealTileSounds;
    [SerializeField] AnimalSoundbankConfig[] animalSounds;

    /// <summary>
    /// Used in place of the excavator's lookup entry when the placed excavator's footprint x is 1.
    /// Its own delay applies.
    /// </summary>
    [SerializeField] SoundbankWithDelay smallExcavatorPlacement;

    [SerializeField] public SoundManager.EffectSoundBank littariumFenceSound;
    [SerializeField] public SoundManager.EffectSoundBank pipeHubWaves;
    [SerializeField] public SoundManager.EffectSoundBank pipeHubPipe;
    [SerializeField] public SoundManager.EffectSoundBank leafTornadoSound;
    [SerializeField] public SoundManager.EffectSoundBank drillBreakSound;
    [SerializeField] public SoundManager.EffectSoundBank laserBreakSound;
    [SerializeField] public SoundManager.EffectSoundBank undoSound;
    [SerializeField] public SoundManager.EffectSoundBank airshipSequence;
    [SerializeField] public PoundLockSounds poundLockSounds;

    [SerializeField] public SoundManager.EffectSoundBank cloudsWhoosh;
    [SerializeField] public SoundManager.EffectSoundBank cloudsWhooshPlanet;
    [SerializeField] public SoundManager.EffectSoundBank worldMapDot;
    [SerializeField] public SoundManager.EffectSoundBank planetZoomIn;
    [SerializeField] public SoundManager.EffectSoundBank worldMapUnlockMission;
    [SerializeField] public SoundManager.EffectSoundBank plantsGrow;
    [SerializeField] public SoundManager.EffectSoundBank WManimalTokenSuccess;
    [SerializeField] public SoundManager.EffectSoundBank WManimalTokenFail;
    [SerializeField] public SoundManager.EffectSoundBank WManimalTokenWhoosh;
    [SerializeField] public SoundManager.EffectSoundBank WManimalTokenArrive;
    [SerializeField] public SoundManager.EffectSoundBank wmBiomeComplete;
    [SerializeField] public SoundManager.EffectSoundBank wmAnimalComplete;
    [SerializeField] public SoundManager.EffectSoundBank wmBarFill;

    //Floating UI
    [SerializeField] public SoundManager.EffectSoundBank mouseDownSound;
    [SerializeField] public SoundManager.EffectSoundBank coinFlip;
    [SerializeField] public SoundManager.EffectSoundBank hoverOver;
    [SerializeField] public SoundManager.EffectSoundBank uiFail;
    [SerializeField] public SoundManager.EffectSoundBank buttonAppear;
    [SerializeField] public SoundManager.EffectSoundBank pressLaunchButton;
    [SerializeField] public SoundManager.EffectSoundBank completeTier;
    [SerializeField] public SoundManager.EffectSoundBank tutorialPanelOpen;
    [SerializeField] public SoundManager.EffectSoundBank tutorialPanelClose;

    [SerializeField] public SoundManager.EffectSoundBank selectAbilityBuilding;
    [SerializeField] public SoundManager.EffectSoundBank openInfoPopup;
    [SerializeField] public SoundManager.EffectSoundBank closeInfoPopup;
    [SerializeField] public SoundManager.EffectSoundBank idealClimateSound;

    //Climate
    [SerializeField] public SoundManager.EffectSoundBank climatePipDry;
    [SerializeField] public SoundManager.EffectSoundBank climatePipWet;
    [SerializeField] public SoundManager.EffectSoundBank climatePipCold;
    [SerializeField] public SoundManager.EffectSoundBank climatePipHot;

    // Animal missions
    [SerializeField] public SoundManager.EffectSoundBank animalTokenSuccess;
    [SerializeField] public SoundManager.EffectSoundBank animalTokenFail;
    [SerializeField] public SoundManager.EffectSoundBank animalTokenWhoosh;
    [SerializeField] public SoundManager.EffectSoundBank animalTokenArrive;

    // Task Processing buildings
    [SerializeField] public SoundManager.EffectSoundBank generalRecycle;
    [SerializeField] public SoundManager.EffectSoundBank loadingPortRecycle;

    // Random events
    [SerializeField] public SoundManager.EffectSoundBank earthquake;
    [SerializeField] public SoundManager.EffectSoundBank earthquakeRumble;
    [SerializeField] public SoundManager.EffectSoundBank warningSiren;
    [SerializeField] public SoundManager.EffectSoundBank radiationBuildingBreak;
    [FormerlySerializedAs("giegerCounterTick")] [SerializeField] public SoundManager.EffectSoundBank geigerCounterTick;
    [FormerlySerializedAs("giegerCounterTick")] [SerializeField] public SoundManager.EffectSoundBank geigerCounterWhine;
    [SerializeField] public SoundManager.EffectSoundBank solarAmpStartFire;
    [SerializeField] public SoundManager.EffectSoundBank dredgerDredge;
    [SerializeField] public SoundManager.EffectSoundBank confirmButtonDown;
    [SerializeField] public SoundManager.EffectSoundBank confirmButtonUp;
    [SerializeField] public SoundManager.EffectSoundBank navButtonDown;
    [SerializeField] public SoundManager.EffectSoundBank navButtonUp;

    [SerializeField] public SoundManager.EffectSoundBank radialFill;
    [SerializeField] public SoundManager.EffectSoundBank radialFillComplete;

    [SerializeField] public SoundManager.EffectSoundBank screenTurnOn;
    [SerializeField] public SoundManager.EffectSoundBank screenTurnOnSmall;

    [SerializeField] public SoundManager.EffectSoundBank pickUp;
    [SerializeField] public SoundManager.EffectSoundBank putAway;

    //SeedBank Panel
    [SerializeField] public SoundManager.EffectSoundBank seedbankScan;
    [SerializeField] public SoundManager.EffectSoundBank seedbankPan;
    [SerializeField] public SoundManager.EffectSoundBank buttonCoverOpen;

    //Handbook
    [SerializeField] public SoundManager.EffectSoundBank handbookPickUp;
    [SerializeField] public SoundManager.EffectSoundBank handbookPutAway;
    [SerializeField] public SoundManager.EffectSoundBank handbookPageTurn;
    [SerializeField] public SoundManager.EffectSoundBank handbookPageMany;

    /// <summary>
    /// Each lookup stays null until OnEnable fills it from the serialized arrays. The null checks
    /// there stop a repeated OnEnable from rebuilding a table that already exists.
    /// </summary>
    Dictionary<Type, SoundbankWithDelay[]> _buildingPlacementSoundLookup;
    Dictionary<Type, SoundbankWithDelay[]> _buildingIdleSoundLookup;
    Dictionary<Type, SoundManager.EffectSoundBank> _tileSoundLookup;
    Dictionary<Type, SoundManager.EffectSoundBank> _idealTileSoundLookup;
    Dictionary<AnimalType, SoundManager.EffectSoundBank> _animalPlacementSoundLookup;
    Dictionary<AnimalType, SoundManager.AmbienceSoundBank> _animalAmbienceSoundLookup;
    /// <summary>
    /// Maps an animal to a table that maps animation event keys to banks. OnEnable gives every
    /// configured animal a table, even an empty one.
    /// </summary>
    Dictionary<AnimalType, Dictionary<string, SoundManager.EffectSoundBank>> _animalAnimationSoundLookup;

    [System.Serializable]
    struct BuildingSoundbankConfig {
        public Type type;
        public SoundbankWithDelay[] placementSoundBanks;
        public SoundbankWithDelay[] idleLoops;
    }

    [System.Serializable]
    struct TileSoundbankConfig {
        public Type type;
        public SoundManager.EffectSoundBank soundBank;
    }

    [System.Serializable]
    struct AnimalSoundbankConfig {
        [FormerlySerializedAs("animal")] public AnimalType animalType;
        [Tooltip("Plays when the animal is spawned")]
        public SoundManager.EffectSoundBank placementSound;
        [Tooltip("Ambience spawning from the herd")]
        public SoundManager.AmbienceSoundBank ambienceSound;
        [Tooltip("List of sounds triggered by specific animation events in the animal's animations")]
        public List<AnimalAnimationSound> animationSounds;
    }

    [System.Serializable]
    struct AnimalAnimationSound {
        [Tooltip("This needs to match a string sent by the PlaySound animation event in one of this animal's animations")]
        public string key;
        public SoundManager.EffectSoundBank sound;
    }

    [System.Serializable]
    struct SoundbankWithDelay {
        public float delay;
        public SoundManager.EffectSoundBank soundBank;
    }

    [System.Serializable]
    public struct PoundLockSounds {
        public SoundManager.EffectSoundBank gateDown;
        public SoundManager.EffectSoundBank gateUp;
        public SoundManager.EffectSoundBank waterDown;
        public SoundManager.EffectSoundBank waterUp;
    }

    /// <summary>
    /// `Dictionary.Add` throws `ArgumentException` on a duplicate key, so each type or animal may
    /// appear only once per array. If one table throws, the tables after it are left null.
    /// </summary>
    void OnEnable() {
        if (_buildingPlacementSoundLookup == null) {
            _buildingPlacementSoundLookup = new Dictionary<Type, SoundbankWithDelay[]>();
            foreach (var c in buildingSounds)
                _buildingPlacementSoundLookup.Add(c.type, c.placementSoundBanks);
        }

        if (_buildingIdleSoundLookup == null) {
            _buildingIdleSoundLookup = new Dictionary<Type, SoundbankWithDelay[]>();
            // Built from the same `buildingSounds` array as the placement table, so both tables
            // have the same building types as keys.
            foreach (var c in buildingSounds)
                _buildingIdleSoundLookup.Add(c.type, c.idleLoops);
        }

        if (_tileSoundLookup == null) {
            _tileSoundLookup = new Dictionary<Type, SoundManager.EffectSoundBank>();
            foreach (var c in tileSounds)
                _tileSoundLookup.Add(c.type, c.soundBank);
        }

        if (_idealTileSoundLookup == null) {
            _idealTileSoundLookup = new Dictionary<Type, SoundManager.EffectSoundBank>();
            foreach (var c in idealTileSounds)
                _idealTileSoundLookup.Add(c.type, c.soundBank);
        }

        if (_animalPlacementSoundLookup == null) {
            _animalPlacementSoundLookup = new Dictionary<AnimalType, SoundManager.EffectSoundBank>();
            foreach (var c in animalSounds)
                _animalPlacementSoundLookup.Add(c.animalType, c.placementSound);
        }
        
        if (_animalAnimationSoundLookup == null) {
            _animalAnimationSoundLookup = new Dictionary<AnimalType, Dictionary<string, SoundManager.EffectSoundBank>>();
            // An animal whose `animationSounds` list is null still gets an empty table.
            // PlayAnimalAnimationSound can then warn about the missing key rather than skip
            // silently.
            foreach (var c in animalSounds) {
                var soundLookup = new Dictionary<string, SoundManager.EffectSoundBank>();
                if (c.animationSounds != null)
                    foreach (var sound in c.animationSounds)
                        soundLookup.Add(sound.key, sound.sound);
                _animalAnimationSoundLookup.Add(c.animalType, soundLookup);
            }
        }

        if (_animalAmbienceSoundLookup == null) {
            _animalAmbienceSoundLookup = new Dictionary<AnimalType, SoundManager.AmbienceSoundBank>();
            foreach (var c in animalSounds)
                _animalAmbienceSoundLookup.Add(c.animalType, c.ambienceSound);
        }
    }

    /// <summary>
    /// Types with no entry are ignored. Exceptions thrown by Play are logged instead of reaching
    /// the caller.
    /// </summary>
    public void PlayTileSound(Type type) {
        try {
            if (_tileSoundLookup.ContainsKey(type))
                _tileSoundLookup[type].Play();
        }
        catch (Exception ex) {
            Debug.LogError(ex);
        }
    }

    public void PlayIdealTileSound(Type type) {
        try {
            if (_idealTileSoundLookup.ContainsKey(type))
                _idealTileSoundLookup[type].Play();
        }
        catch (Exception ex) {
            Debug.LogError(ex);
        }
    }

    /// <summary>
    /// Example: an entry with delays 0 and 0.5 plays the first bank now and the second after 0.5 s
    /// in a coroutine. Placement sounds are skipped when `isLoadingFromSave` is set or `building`
    /// is null. Idle loops still start in both the fresh and the loaded case, as long as the
    /// building is given.
    /// </summary>
    public void PlayBuildingPlacementSounds(Type type, ViewBuilding building, bool isLoadingFromSave = false) {
        try {
            // A small excavator always goes through the coroutine, even when
            // `smallExcavatorPlacement.delay` is zero. Its type's lookup entry is never used here.
            if (type == Type.Excavator && building != null && building.UnderlyingBuilding.Footprint.x == 1) {
                if (!isLoadingFromSave)
                    CoroutineUtils.StartCoroutine(PlayPlacementSoundBankDelayed(smallExcavatorPlacement, building));
            } else if (building != null && _buildingPlacementSoundLookup.ContainsKey(type) && !isLoadingFromSave) {
                foreach (var soundbankWithDelay in _buildingPlacementSoundLookup[type]) {
                    // Placement banks are played without a position, unlike idle loops, which play
                    // at the building centre.
                    if (soundbankWithDelay.delay <= 0)
                        soundbankWithDelay.soundBank.Play();
                    else
                        CoroutineUtils.StartCoroutine(PlayPlacementSoundBankDelayed(soundbankWithDelay, building));
                }
            }

            // Idle sounds are handled here. They are started with a delay if required and looped by default
            if (building != null && _buildingIdleSoundLookup.ContainsKey(type)) {
                // Each started loop is written to `building.idleSound`. When a type has several
                // idle entries, only the last one to start remains referenced there.
                foreach (var sound in _buildingIdleSoundLookup[type]) {
                    if (sound.delay <= 0) {
                        var newSoundInstance = sound.soundBank.Play(building.GetCentre());
                        if (newSoundInstance) {
                            newSoundInstance.IsLooping = true;
                            building.idleSound = newSoundInstance;
                        }
                    } else {
                        CoroutineUtils.StartCoroutine(PlayIdleSoundBankDelayedAtAndLoop(sound, building));
                    }
                }
            }
        }
        catch (Exception ex) {
            Debug.LogError(ex);
        }
    }

    /// <summary>
    /// Plays once the delay ends, whether or not the building still exists at that point.
    /// </summary>
    IEnumerator PlayPlacementSoundBankDelayed(SoundbankWithDelay soundbankWithDelay, ViewBuilding viewBuilding) {
        yield return new WaitForSeconds(soundbankWithDelay.delay);
        soundbankWithDelay.soundBank.Play();
    }
    
    IEnumerator PlayIdleSoundBankDelayedAtAndLoop(SoundbankWithDelay soundbankWithDelay, ViewBuilding viewBuilding) {
        yield return new WaitForSeconds(soundbankWithDelay.delay);
        // Unity's overloaded bool check is false for a building destroyed during the wait. Such a
        // building gets no idle loop.
        if (viewBuilding) {
            var newSoundInstance = soundbankWithDelay.soundBank.Play(viewBuilding.GetCentre());
            if (newSoundInstance) {
                newSoundInstance.IsLooping = true;
                viewBuilding.idleSound = newSoundInstance;
            }
        }
    }

    /// <summary>
    /// Plays at a world position. Animals with no config entry play nothing.
    /// </summary>
    public void PlayAnimalPlacementSound(AnimalType animalType, Vector3 position) {
        if (_animalPlacementSoundLookup.ContainsKey(animalType))
            _animalPlacementSoundLookup[animalType].Play(position);
    }

    public void PlayAnimalAnimationSound(AnimalType animalType, string soundKey, Vector3 position) {
        // An animal with no config is skipped silently. A configured animal with an unknown key
        // only logs a warning.
        if (_animalAnimationSoundLookup.ContainsKey(animalType)) {
            if (_animalAnimationSoundLookup[animalType].ContainsKey(soundKey)) {
                _animalAnimationSoundLookup[animalType][soundKey].Play(position);
            } else
                Debug.LogWarning(
                    $"Attempted to play {soundKey} as an animal action sound for {animalType}, but no sound with that key exists! Add it to the AudioHolder and make sure the key and the string in the animation event matches");
        }
    }

    /// <summary>
    /// For each animal in the current region that has a config entry, reads the Animator controller
    /// on its first prefab and checks every event in every clip. This needs `prefabs[0]` to carry
    /// an `Animator`.
    /// </summary>
    public void ValidateAnimalAnimationSounds() {
        foreach (var kvp in AnimalsHandler.Instance.animalsInCurrentRegion) {
            // The ambience table and the animation table are built from the same `animalSounds`,
            // so passing this check means the index into `_animalAnimationSoundLookup` below has
            // the key.
            if (_animalAmbienceSoundLookup.ContainsKey(kvp.Key)) {
                var contoller = kvp.Value.prefabs[0].GetComponent<Animator>().runtimeAnimatorController;
                var clips = contoller.animationClips;
                foreach (var clip in clips) {
                    var events = clip.events;
                    foreach (var ev in events) {
                        // We only care about the ones we're using
                        if (ev.functionName != "PlaySound" && ev.functionName != "PlayParticle" && ev.functionName != "PlayParticleObject")
                            continue;
                        // Particle events get through the filter above but are never checked. Only
                        // `PlaySound` keys are validated.
                        if (ev.functionName == "PlaySound" && !_animalAnimationSoundLookup[kvp.Key].ContainsKey(ev.stringParameter)) {
                            Debug.LogError($"Found an unrecognised parameter for an animation sound: \"{ev.stringParameter}\" for {kvp.Key}");
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// The returned instance follows `followTransform`. The method returns null for animals with no
    /// config entry, so callers must handle null.
    /// </summary>
    public SoundManager.AmbienceSoundInstance StartAnimalAmbienceSound(AnimalType animalType, Transform followTransform) {
        if (_animalAmbienceSoundLookup.ContainsKey(animalType))
            return _animalAmbienceSoundLookup[animalType].Play(followTransform);
        return null;
    }
}
}
