/*
 * Queues animal group notifications and shows them one at a time in a single reused popup. Update
 * takes the next queued entry only when the popup is hidden, notifications are not paused and the
 * game is in the default interaction mode. At least delayBetweenMessages seconds must also have
 * passed since the last dismissal. Init fills the popup, plays a sound chosen by animal type and
 * rewires the close and go-to buttons. Both buttons hide the popup and restart the delay.
 * PauseNotifications and ResumeNotifications hide the current popup and bring it back.
 */
using System;
using System.Collections.Generic;
using Controller;
using Data;
using Framework;
using Lib;
using Lib.InteractionModes;
using Model;
using Sirenix.OdinInspector;
using SoundManager;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;
using View.Tiles.New.Landscape;

namespace View.UiHelpers.AnimalInterface
{
    public class AnimalNotification : SingletonBehaviour<AnimalNotification>
    {
        [Header("Parameters")][SerializeField]
        private float delayBetweenMessages = 2f;

        [Header("Audio")]
        [InlineProperty][SerializeField] private EffectSoundBank generalNotificationSound;
        /// <summary>
        /// Pairs an animal type with its sound. Init plays the first matching entry and falls back
        /// to the general sound when no entry matches.
        /// </summary>
        [Serializable]
        private struct NotificationSound
        {
            public AnimalType animalType;
            public EffectSoundBank soundBank;
        }
        
        [SerializeField] private NotificationSound[] notificationSounds;
        
        [Header("References")]
        [SerializeField] private Image icon;
        [SerializeField] private TextMeshProUGUI message;
        [SerializeField] private Button gotoButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private UiTweener uiTweener;
        /// <summary>
        /// When false, null queue entries are dropped without showing anything. When true, they
        /// show a generic notification with the general sound.
        /// </summary>
        [SerializeField] private bool allowNullMessages;

        private List<AnimalGroup> _queue;
        /// <summary>
        /// Time.time of the last dismissal or blocking frame; the gap between messages is measured
        /// from it.
        /// </summary>
        private float _lastMessageDismissedTime;
        private bool _isPaused;
        /// <summary>
        /// Non-null while a group's popup is up. ResumeNotifications uses it to decide whether to
        /// show the popup again, so a generic (null) notification is not restored.
        /// </summary>
        private AnimalGroup _currentlyShowingGroup;

        protected override void Awake()
        {
            base.Awake();
            _currentlyShowingGroup = null;
            // Six is only the initial capacity; the list grows as needed.
            _queue = new List<AnimalGroup>(6);
        }
        
        private void Start()
        {
            // Rebuilds the layout once at start so the popup's size is settled before its first
            // show.
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
        }

        public void QueueNotification(AnimalGroup AnimalGroup)
        {
            // Null is accepted; whether a null entry shows anything depends on allowNullMessages.
            _queue.Add(AnimalGroup);
        }

        private void Update()
        {
            // IsHidden being false means a notification is still on screen, so nothing new is
            // taken until it is dismissed.
            if (!uiTweener.IsHidden || _isPaused) return;

            if (MonoSingleton<GameController>.Instance.CurrentInteractionMode.GetType() !=
                typeof(DefaultInteractionMode))
            {
                // Restarting the timer on every frame outside the default mode means a
                // notification waits the full delay after the mode changes back.
                _lastMessageDismissedTime = Time.time;
                return;
            }

            
            if (_queue.Count == 0) return;
            
            // Example: with a delay of 2 and the last dismissal at 10.0, at time 11.5 the
            // difference of 1.5 is under 2 and nothing shows; from 12.0 on, the next entry is
            // shown.
            if (Time.time - _lastMessageDismissedTime < delayBetweenMessages)
                return;

            ShowNextNotification();

        }

        public void PauseNotifications()
        {
            uiTweener.Hide(false, false);
            _isPaused = true;
        }

        public void ResumeNotifications()
        {
            _isPaused = false;
            if (_currentlyShowingGroup != null)
            {
                uiTweener.Show();
            }
        }

        public void DelayNotification()
        {
            // Pushes the next notification back by a full delay from now without touching the one
            // on screen.
            _lastMessageDismissedTime = Time.time;
        }

        private void ShowNextNotification()
        {
            var nextAnimalGroup = _queue[0];
            // Entries are taken oldest first.
            _queue.RemoveAt(0);

            if (nextAnimalGroup != null)
            {
                Init(nextAnimalGroup);
                return;
            }
            
            // A null entry with allowNullMessages false is consumed silently, and Update may take
            // the following entry on the next frame.
            if (allowNullMessages)
            {
                Init(null);
            }
            
            
        }

        private void Init(AnimalGroup animalGroup)
        {
            var viewGroup = MonoSingleton<AnimalController>.Instance.GetViewAnimalGroup(animalGroup);

            // Without a view group, the icon keeps whatever sprite a previous notification set.
            if (animalGroup != null && viewGroup != null)
            {
                icon.sprite = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.GetAnimalIcon(viewGroup.Type,
                    true);
            }


            _currentlyShowingGroup = animalGroup;
            message.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault("Ui.Animals.NewNotification");
            // The field is replaced with SetUpFont's return value, as the other popups do with
            // their texts.
            message = MonoSingleton<StringsController>.Instance.SetUpFont(message, true);
            uiTweener.Show();

            if (animalGroup != null)
            {
                var soundPlayed = false;

                // play the appropriate sound
                foreach (var entry in notificationSounds)
                {
                    if (animalGroup.type != entry.animalType) continue;
                    entry.soundBank.Play();
                    soundPlayed = true;
                    break;
                }

                // The null-conditional skips the fallback sound when none is assigned.
                if (!soundPlayed) generalNotificationSound?.Play();
            }
            
            else generalNotificationSound?.Play();


            // Listeners are cleared first because the popup is reused. Each Init's lambdas capture
            // that notification's group, so stale listeners would act on an older group.
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(() =>
            {
                Debug.Log("Close animal notifications");
                uiTweener.Hide(false, false);
                _lastMessageDismissedTime = Time.time;
                _currentlyShowingGroup = null;
            });

            gotoButton.onClick.RemoveAllListeners();
            gotoButton.onClick.AddListener(() =>
            {
                Debug.Log("Goto animal group");
                if (animalGroup != null && viewGroup != null)
                {
                    // The camera moves over 0.5 seconds to one animal picked by ChooseOne. If the
                    // group has no animals, the button only closes the popup.
                    if (viewGroup.Animals != null && viewGroup.Animals.Count > 0)
                        CoroutineUtils.StartCoroutine(MonoSingleton<CameraController>.Instance.MoveCameraToPoint(.5f,
                            viewGroup.Animals.ChooseOne().transform.position, 0f));
                }

                uiTweener.Hide(false, false);
                _lastMessageDismissedTime = Time.time;
                _currentlyShowingGroup = null;
            });
            
            
        }
    }
}
