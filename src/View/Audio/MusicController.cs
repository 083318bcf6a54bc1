/*
 * Chooses and sequences the game's background music. A single persistent instance holds one
 * current MusicTrack, picks the menu, world-map or region-and-tier playlist when a scene is
 * initialised, and advances through it from LateUpdate. A track ends either on its own or through
 * StopCurrentTrack, which clears currentTrack and arms two countdowns, fadeOutShortCircuitTimer
 * and _advanceTicker; LateUpdate drains both before calling PlayNext again. PlayNext dispatches on
 * _trackList and moves up a tier when game progression rises, while CheckTierPlayNext walks the
 * chosen tier array with a wrapping index. Event methods send one-off tracks through PlaySpecial,
 * which only interrupts lower-priority music that has played long enough, unless forced.
 */
using System;
using Controller;
using Framework;
using Lib.InteractionModes;
using Model;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;

namespace View.Audio
{
    public class MusicController : MonoSingleton<MusicController>
    {
        /// <summary>
        /// Only entry 0 is ever played, because the Menu case in PlayNext always resets the index
        /// to 0 before using it.
        /// </summary>
        [Header("Menu Tracks")] [SerializeField]
        private MusicTrack[] menuTrackList;

        /// <summary>
        /// Per-region tier playlists; InitMusicForLevel copies one region's set into the _tierN
        /// fields.
        /// </summary>
        [Header("Temperate Tracks")] [SerializeField]
        private MusicTrack[] temperate1;

        [SerializeField] private MusicTrack[] temperate2;
        [SerializeField] private MusicTrack[] temperate3;

        [Header("Tropical Tracks")] [SerializeField]
        private MusicTrack[] tropical1;

        /// <summary>
        /// Replaces tropical1 as the tier-1 list when the mission is TropicalCaldera.
        /// </summary>
        [SerializeField] private MusicTrack[] tropical1NoWater;
        [SerializeField] private MusicTrack[] tropical2;
        [SerializeField] private MusicTrack[] tropical3;

        [Header("Polar Tracks")] [SerializeField]
        private MusicTrack[] polar1;

        /// <summary>
        /// Tier-1 list for every polar mission except PolarVolcano, which gets polar1.
        /// </summary>
        [SerializeField] private MusicTrack[] polar1NoLava;
        [SerializeField] private MusicTrack[] polar2;
        [SerializeField] private MusicTrack[] polar3;

        [Header("City Tracks")] [SerializeField]
        private MusicTrack[] city1;

        [SerializeField] private MusicTrack[] city2;
        [SerializeField] private MusicTrack[] city3;

        /// <summary>
        /// Played instead of the tier-1 list while a tutorial or the difficulty selector is active.
        /// </summary>
        [SerializeField] private MusicTrack tutorialChords;

        /// <summary>
        /// Active tier lists filled by InitMusicForLevel; CheckTierPlayNext does nothing while the
        /// selected one is null or empty.
        /// </summary>
        private MusicTrack[] _tier1TrackList;
        private MusicTrack[] _tier2TrackList;
        private MusicTrack[] _tier3TrackList;
        /// <summary>
        /// Where the temperate tier-1 list restarts after its last entry, so earlier entries play
        /// only on the first pass; e.g. 4 tracks and index 2 give 0, 1, 2, 3, 2, 3 and so on.
        /// </summary>
        [SerializeField] private int tier1LoopIndex;

        [SerializeField]
        private MusicTrack titleTrack;

        [SerializeField] private MusicTrack fireTrack;
        [SerializeField] private MusicTrack forestTrack;
        [SerializeField] private MusicTrack temperateRainTrack;
        [SerializeField] private MusicTrack tropicalRainTrack;
        [SerializeField] private MusicTrack polarSnowTrack;
        [SerializeField] private MusicTrack polarSnowFirstTimeTrack;
        [SerializeField] private MusicTrack cityRainTrack;

        [SerializeField] private MusicTrack coralTrack;
        [SerializeField] private MusicTrack victoryTrack;
        [SerializeField] private MusicTrack earthquakeBuildupTrack;
        [SerializeField] private MusicTrack earthquakeTrack;
        [SerializeField] private MusicTrack takeoffTrack;
        [SerializeField] private MusicTrack polarVictoryTrack;
        [SerializeField] private MusicTrack calderaFillingTrack;
        [SerializeField] private LoopedMiddleTrack sunflowersTrack;

        /// <summary>
        /// Grace window after a tier change: CheckTierPlayNext fades an old-tier track out with
        /// half of this as delay and half as duration, which is 10 s plus 10 s at the default of
        /// 20.
        /// </summary>
        [SerializeField]
        private float maxTimeInNewTierBeforeNewTrack = 20f;

        /// <summary>
        /// Fade length used when PlaySpecial or the Menu playlist replaces the current track.
        /// </summary>
        private float _defaultFadeTime = 5f;

        #region Private Fields

        /// <summary>
        /// Set to delay plus fade duration by StopCurrentTrack when asked. While it is positive,
        /// LateUpdate and CheckTierPlayNext hold off starting the next track, so a fading track is
        /// not overlapped.
        /// </summary>
        [SerializeField] private float fadeOutShortCircuitTimer;

        /// <summary>
        /// Playlist that PlayNext dispatches on, set by InitMusicForLevel and UpdateTrackTier.
        /// </summary>
        private TrackList _trackList;
        private TrackList _previousTrackList;
        /// <summary>
        /// Level time of the last UpdateTrackTier, which is compared against
        /// maxTimeInNewTierBeforeNewTrack.
        /// </summary>
        private float _tierChangeTime;
        /// <summary>
        /// Index of the last played entry in the current tier list; -1 means the next increment
        /// selects entry 0.
        /// </summary>
        private int _clipIndex;
        /// <summary>
        /// Progression tier the music last caught up with. PlayNext compares it with the live tier
        /// to detect a rise.
        /// </summary>
        private int _myProgressionTier;
        private float _volume;
        /// <summary>
        /// Null means silence. LateUpdate schedules the next track only while it is null.
        /// </summary>
        public MusicTrack currentTrack;
        /// <summary>
        /// Seconds left before LateUpdate calls PlayNext once no track is current. It is loaded
        /// from a track's autoAdvanceDelay, so the default of -1 advances on the next frame.
        /// </summary>
        private float _advanceTicker;
        /// <summary>
        /// First instance created. It survives scene loads, and later copies destroy themselves in
        /// Awake.
        /// </summary>
        private static MusicController Loaded;
        public bool InMainGameScene => SceneManager.GetActiveScene().name.Equals("Main");

        /// <summary>
        /// Makes the first polar precipitation event in a level use polarSnowFirstTimeTrack;
        /// InitMusicForLevel clears it.
        /// </summary>
        private bool _hasPlayedSnowTrack;

        private enum TrackList
        {
            Menu,
            Tier1,
            Tier2,
            Tier3,
            WorldMap
        }

        #endregion

        #region Debug

        /// <summary>
        /// Stops the track directly rather than through StopCurrentTrack, so neither countdown is
        /// armed before PlayNext picks the next entry.
        /// </summary>
        private void DebugGotoNextTrack()
        {
            if (currentTrack && currentTrack.IsPlaying())
            {
                currentTrack.Stop(false, 0, 0);
                currentTrack = null;
            }

            PlayNext();
        }

        #endregion

        public override void Awake()
        {
            base.Awake();
            // Set to -1 so the first CheckTierPlayNext increment selects entry 0.
            _clipIndex = -1;
            // Nothing auto-advances until a play or stop loads the ticker from a track.
            _advanceTicker = float.MaxValue;

            if (Loaded == null)
            {
                // DontDestroyOnLoad works only on root objects, hence the detach from the parent
                // first.
                transform.SetParent(null);
                DontDestroyOnLoad(gameObject);
                Loaded = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Sets up music by active scene name. Menu and world map start at once, while Main only
        /// fades out leftovers and picks the tier and the region's lists, leaving LateUpdate to
        /// start playback.
        /// </summary>
        public void InitMusicForLevel()
        {
            var currentScene = SceneManager.GetActiveScene().name;
            Debug.Log("MusicController: Initialize music using scene: "+currentScene);
            _hasPlayedSnowTrack = false;
            if (currentScene.Equals("MainMenu"))
            {
                _trackList = TrackList.Menu;
                PlayNext();
            }
            else if (currentScene.Equals("WorldMap"))
            {
                _trackList = TrackList.WorldMap;

                PlayNext();
            }
            else if (currentScene.Equals("Main"))
            {
                if (currentTrack)//it is from the 1st time we enter Main scene (From Title Screen or difficulty selector)
                {
                    // Fades the carried-over track over 3 s and blocks the next pick for those
                    // same 3 s.
                    StopCurrentTrack(true, 0, 3, true);
                }

                // The tier is recorded before UpdateTrackTier, so PlayNext sees no rise straight
                // away.
                _myProgressionTier = GameController.Instance.GameState.progressionState.ProgressionTier;
                UpdateTrackTier();
                switch (GameController.Instance.Region)
                {
                    // Arid assigns no lists, so the tier fields keep whatever they held before.
                    case Region.Arid:
                        break;
                    case Region.Temperate:
                        _tier1TrackList = temperate1;
                        _tier2TrackList = temperate2;
                        _tier3TrackList = temperate3;
                        break;
                    case Region.Tropical:
                    {
                        if (GameController.Instance.Mission == Mission.TropicalCaldera )
                        {
                            _tier1TrackList = tropical1NoWater;
                        }
                        else
                        {
                            _tier1TrackList = tropical1;
                        }

                        _tier2TrackList = tropical2;
                        _tier3TrackList = tropical3;

                        break;
                    }
                    case Region.Polar:

                        if (GameController.Instance.Mission == Mission.PolarVolcano)
                        {
                            _tier1TrackList = polar1;
                        }
                        else
                        {
                            _tier1TrackList = polar1NoLava;
                        }

                        _tier2TrackList = polar2;
                        _tier3TrackList = polar3;
                        break;
                    case Region.City:
                        _tier1TrackList = city1;
                        _tier2TrackList = city2;
                        _tier3TrackList = city3;
                        break;
                    default:
                        // This is outside PlayNext's try block, so an unknown region is not caught
                        // here.
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Includes inactive children, which matters because every MusicTrack deactivates its
            // own object in Awake.
            foreach (var child in GetComponentsInChildren<MusicTrack>(true))
                child.ResetOnceOff();
        }

        /// <summary>
        /// Start runs once per object, so after the first scene the persistent instance needs
        /// InitMusicForLevel called again for later scenes.
        /// </summary>
        private void Start() // Awake doesn't run in editor!
        {
            InitMusicForLevel();
        }

        private void LateUpdate()
        {
            
            // During a cutscene nothing advances or counts down, so both timers pause as well.
            if (SceneManager.GetActiveScene().name.Equals("Main") && GameController.Instance && GameController.Instance.CurrentInteractionMode is CutsceneInteractionMode)
            {
                return;//otherwise it will play in the middle of cutscenes
            }

            // A track that ended by itself is cleared without a fade or short-circuit delay,
            // leaving only its autoAdvanceDelay before the next one.
            if (currentTrack && !currentTrack.IsPlaying())
            {
                StopCurrentTrack(false, 0, 0, false);
            }

            if (!currentTrack)
            {
                // The short-circuit wait runs first; the advance ticker only starts counting once
                // it has expired.
                if (fadeOutShortCircuitTimer > 0f)
                {
                    fadeOutShortCircuitTimer -= Time.deltaTime;
                    return;
                }

                if (_advanceTicker > 0f)
                {
                    _advanceTicker -= Time.deltaTime;
                    return;
                }

                if (_advanceTicker <= 0f)
                {
                    if (currentTrack)
                    {
                        StopCurrentTrack(false, 0, 0, false);
                    }

                    PlayNext();
                }
            }
        }

        //This function changes the track tier if the player is in a new game progression tier and we're in main scene
        private void UpdateTrackTier()
        {
            TrackList trackIndex;
            // Tiers above 3 or below 1 fall back to Tier1.
            switch (GameController.Instance.GameState.progressionState.ProgressionTier)
            {
                case 1:
                    trackIndex = TrackList.Tier1;
                    break;
                case 2:
                    trackIndex = TrackList.Tier2;
                    break;
                case 3:
                    trackIndex = TrackList.Tier3;
                    break;
                default:
                    trackIndex = TrackList.Tier1;
                    break;
            }

            _trackList = trackIndex;

            // Restarts the new list at its first entry and stamps the change time for
            // CheckTierPlayNext's grace window. _myProgressionTier is not changed here.
            _clipIndex = -1;
            _tierChangeTime = Time.timeSinceLevelLoad;
        }

        //Play "special" one off music,only in Main scene!
        private void PlaySpecial(MusicTrack musicTrack, bool forceInterrupt = false)
        {
            if (currentTrack)
            {
                // Equal priority also blocks, so a special track can never replace another track
                // of the same priority.
                if (musicTrack.priority <= currentTrack.priority)
                {
                    //Can't interrupt a higher priority music, ignore!
                    return;
                }

                // Base MusicTrack.GetPlayTime returns -1, so a track that does not override it can
                // only be interrupted with forceInterrupt.
                if (!forceInterrupt && currentTrack.GetPlayTime() < 20f)
                {
                    //Wait another X seconds before the music can be interrupted. Unless forceInterrupt is on!
                    return;
                }
            }

            // Tracks still cooling down from their last Stop are skipped, even when forced.
            if (!musicTrack.IsCooledDown)
            {
                return;
            }

            Debug.Log($"<color=yellow>Music Controller:</color> Playing special event music {musicTrack}");
            // Fading out clears currentTrack, so AssignAndPlayNext starts the special track at
            // once over the 5 s fade. No short-circuit time is added.
            FadeOutCurrentMusic();
            AssignAndPlayNext(musicTrack);
            
        }

        //Play fire sound (Only in Main scene!)
        public void PlayFireTrack()
        {
            PlaySpecial(fireTrack);
        }
        
        //Play forest sound (Only in Main scene!)
        public void PlayForestTrack()
        {
            PlaySpecial(forestTrack);
        }

        //Play rain sound (Only in Main scene!)
        public void PlayRainTrack()
        {
            // Are we in the polar
            if (GameController.Instance.Region == Region.Polar)
            {
                // If we haven't played polar snow track, play that first
                if (_hasPlayedSnowTrack == false)
                {
                    // The flag is set before PlaySpecial, so the first-time variant counts as used
                    // even when PlaySpecial declines it for priority, play time or cooldown.
                    _hasPlayedSnowTrack = true;

                    // play polar snow first
                    PlaySpecial(polarSnowFirstTimeTrack);
                }
                else
                {
                    // else play the regular polar track
                    PlaySpecial(polarSnowTrack);
                }
            } 
            else if (GameController.Instance.Region == Region.Tropical)
            {
                PlaySpecial(tropicalRainTrack);
            }
            else if (GameController.Instance.Region == Region.City)
            {
                PlaySpecial(cityRainTrack);
            }
            else
            {
                // Else, temperate
                PlaySpecial(temperateRainTrack);
            }
        }

        //Play victory, based on region (Main scene only)
        public void PlayVictoryTrack()
        {
            // Forcing only skips the 20 s play-time wait; priority and cooldown checks still
            // apply.
            if (GameController.Instance.Region == Region.Polar)
            {
                PlaySpecial(polarVictoryTrack, true);
            }
            else
            {
                PlaySpecial(victoryTrack, true);
            }
        }

        //Play title (Main menu only)
        public void PlayTitleTrack()
        {
            PlaySpecial(titleTrack, true);
        }

        //Play coral sound (Main scene only)
        public void PlayCoralTrack()
        {
            PlaySpecial(coralTrack);
        }

        //Play earthquake buildup sound (Main scene only)
        public void PlayEarthquakeBuildupTrack()
        {
            PlaySpecial(earthquakeBuildupTrack, true);
        }

        //Play earthquake sound (Main scene only)
        public void PlayEarthquakeTrack()
        {
            PlaySpecial(earthquakeTrack, true);
        }

        //Play sunflower track, when geodes appear
        public void PlaySunflowersTrackStart()
        {
            // Bypasses PlaySpecial's priority, play-time and cooldown checks, stops whatever plays
            // without a fade, and does not reload _advanceTicker.
            if (currentTrack != null)
                StopCurrentTrack(false, 0, 2, false);

            currentTrack = sunflowersTrack;
            currentTrack.Reset();
            sunflowersTrack.PlaySpecial(LoopedMiddleTrack.PlayMode.Start);
        }

        public void PlaySunflowersTrackEnd()
        {
            // Meant to follow PlaySunflowersTrackStart. A mismatch is only logged.
            if (currentTrack != sunflowersTrack)
                Debug.LogError("Current track should be sunflowers track!");
            ((LoopedMiddleTrack)currentTrack).PlaySpecial(LoopedMiddleTrack.PlayMode.End);
        }

        public void PlayRocketLaunchTrack()
        {
        
            // The persistent flag is set after PlaySpecial because StaticTrack creates its sound
            // instance inside PlayNext.
            PlaySpecial(takeoffTrack,true);
            ((StaticTrack)takeoffTrack).SoundInstance.SetPersistant(true);
        }

        public void PlayCalderaFillingTrack()
        {
            PlaySpecial(calderaFillingTrack,true);
        }

        private void FadeOutCurrentMusic()
        {
            if (!currentTrack)
            {
                return;
            }

            StopCurrentTrack(true, 0, _defaultFadeTime, false);
        }

        //Play next music in playlist
        public void PlayNext()
        {
            // Any exception in track selection, such as an empty menu list, becomes one log entry
            // naming the playlist.
            try
            {
                //Tier changed during the round, update it
                if (InMainGameScene && GameController.Instance.GameState.progressionState.ProgressionTier > _myProgressionTier)
                {
                    // Only a rise is detected; a lower tier leaves the playlist unchanged.
                    UpdateTrackTier();
                }

                switch (_trackList)
                {
                    case TrackList.Menu:
                        if (currentTrack)
                        {
                            // Fades the old track for 5 s and blocks further advancing for the
                            // same 5 s.
                            StopCurrentTrack(true, 0, _defaultFadeTime, true);
                        }

                        _clipIndex = 0;
                        AssignAndPlayNext(menuTrackList[_clipIndex]);
                        break;
                    case TrackList.Tier1:
                        // Tutorial or difficulty-select state replaces tier 1 with tutorialChords.
                        // Tiers 2 and 3 have no such check.
                        if ((TutorialController.Instance && TutorialController.Instance.TutorialInProgress) ||
                            (GameController.Instance && 
                             (GameController.Instance.CurrentInteractionMode is TutorialInteractionMode || 
                              GameController.Instance.CurrentInteractionMode is DifficultySelectInteractionMode)))
                        {
                            AssignAndPlayNext(tutorialChords);
                        }
                        else
                        {
                            CheckTierPlayNext(1);
                        }

                        break;
                    case TrackList.Tier2:
                        CheckTierPlayNext(2);
                        break;
                    case TrackList.Tier3:
                        CheckTierPlayNext(3);
                        break;
                    case TrackList.WorldMap:
                        //No music on worldmap, silence is golden
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"MusicController Error. TrackList={_trackList}. \n{e}");
            }
        }

        //Stop current track, assign next track and play it
        private void AssignAndPlayNext(MusicTrack newTrack)
        {
            // Hard-stops anything still current. Callers that faded the track out have already
            // cleared it.
            if (currentTrack != null)
                StopCurrentTrack(false,0,0,false);
            currentTrack = newTrack;
            // Reset runs before PlayNext so a StaticTrack drops any leftover instance and starts a
            // fresh one.
            currentTrack.Reset();
            currentTrack.PlayNext();
            // The ticker only runs once currentTrack is null again, so this sets the gap after
            // this track ends on its own.
            _advanceTicker = currentTrack.autoAdvanceDelay;
        }

        //Method for playing next if we're in a tier playlist. This function will check in which tier the player is to find
        //the music tracks to play. It will check if the track specified in the function parameter belongs to that progression
        //tier and if it does it will play it, otherwise it'll just play the next track of the current progression tier.
        private void CheckTierPlayNext(int tier)
        {
            // The list is chosen from _trackList; the tier argument is used only in the
            // comparisons below.
            MusicTrack[] tier1;
            switch (_trackList)
            {
                case TrackList.Tier1:
                    tier1 = _tier1TrackList;
                    break;
                case TrackList.Tier2:
                    tier1 = _tier2TrackList;
                    break;
                case TrackList.Tier3:
                    tier1 = _tier3TrackList;
                    break;
                default:
                    tier1 = _tier1TrackList;
                    break;
            }

            var tierTrackList = tier1;
            if (tierTrackList == null || tierTrackList.Length == 0)
            {
                return;
            }

            if (currentTrack)
            {
                // For example, PlayNext has moved from tier 1 to 2. Within 20 s of the change, the
                // old track fades out over 10 s after a 10 s delay while the 20 s short-circuit
                // timer holds the next pick. Later than that, the code below replaces it at once.
                if (_myProgressionTier != tier )
                {
                    if (Time.timeSinceLevelLoad < (_tierChangeTime + maxTimeInNewTierBeforeNewTrack))
                    {
                        //If player is back in the same tier for a maximum of X seconds, we'll continue playing the current tier sound...
                        StopCurrentTrack(true, maxTimeInNewTierBeforeNewTrack*0.5f, maxTimeInNewTierBeforeNewTrack*0.5f, true);
                        // currentTrack is already null, so once the short-circuit timer runs out,
                        // the next call goes straight to picking from the new list.
                        _myProgressionTier = GameController.Instance.GameState.progressionState.ProgressionTier;
                        return;
                    }
                }
                else
                {
                    //Current progression tier matches playlist tier

                    //Currant track is dynamic, call it upon its special PlayNext function, that actually
                    //applies the choosen dynamic track
                    if (currentTrack is DynamicTrack dynamicTrack)
                    {
                        dynamicTrack.PlayNext();
                    }
                    else if (currentTrack is BlendedTrack blendedTrack)
                    {
                        blendedTrack.PlayNext();
                    }

                    // Any other track type is left playing; only its natural end moves the
                    // playlist on.
                    return;
                }
            }

            // Still inside a fade-out that asked for a short circuit, so this call is skipped.
            if (fadeOutShortCircuitTimer > 0f)
            {
                return;
            }

            // Wrap example: with a list of 3, index 2 becomes 3, which wraps to 0, or to
            // tier1LoopIndex in temperate tier 1.
            _clipIndex++;
            if (_clipIndex >= tierTrackList.Length)
            {
                if (GameController.Instance && GameController.Instance.Region == Region.Temperate && tier == 1)
                    _clipIndex = tier1LoopIndex;
                else
                    _clipIndex = 0;
            }

            AssignAndPlayNext(tierTrackList[_clipIndex]);

            // Progression is read only when a GameController exists.
            if (GameController.Instance)
                _myProgressionTier = GameController.Instance.GameState.progressionState.ProgressionTier;

        }


        //Stop the current music instance
        private void StopCurrentTrack(bool fadeOut, float fadeDelay, float fadeDuration, bool addShortCircuitTime)
        {
            // Null is a no-op, so callers need not check first.
            if (currentTrack==null)
                return;

            if (addShortCircuitTime)
            {
                // For example, a 10 s delay plus a 10 s duration blocks advancing for 20 s.
                // Without the flag, the timer keeps its current value.
                fadeOutShortCircuitTimer = fadeDelay + fadeDuration;
            }

            currentTrack.Stop(fadeOut, fadeDelay, fadeDuration);
            // The outgoing track's autoAdvanceDelay sets the gap before LateUpdate starts the next
            // one.
            _advanceTicker = currentTrack.autoAdvanceDelay;
            currentTrack = null;
        }
    }
}
