/*
 * Spawns research-point tokens at a world position and flies each one across the UI canvas to this
 * panel, keeping the tokens still in flight in a list. SpawnRPTokens converts the world position
 * to screen space once and instantiates one token per count under the UiCanvas singleton. Each
 * token plays its sound cues and gets its own DOTween sequence: a two-second burst outward, then a
 * one-second pull to the panel. A final callback removes the token from the list, plays the
 * arrival sound and destroys the token. The list is created in Awake, so tokens can only be
 * spawned after Awake has run.
 */
using DG.Tweening;
using Framework;
using SoundManager;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using Utils.UiAnimation;

namespace View.UiHelpers
{
    public class MetaCurrencyPanel : MonoSingleton<MetaCurrencyPanel>
    {
        [SerializeField] private Transform researchPointTokenPrefab;
        [SerializeField] private TextMeshProUGUI countText;
        
        private UiTweener _uiTweener;
        private System.Collections.Generic.List<Transform> _researchPointTokens;

        public override void Awake()
        {
            base.Awake();
            _uiTweener = GetComponent<UiTweener>();
            _researchPointTokens = new System.Collections.Generic.List<Transform>();
        }

        private void Start()
        {
        }

        private void Update()
        {
            Refresh();
        }

        public void SpawnRPTokens(Vector3 worldPosition, int count)
        {
            // The conversion uses Camera.main, so a main camera must exist when this is called. A
            // count of zero or less skips the loop, and only Refresh runs.
            Vector3 screenStartPosition = Camera.main.WorldToScreenPoint(worldPosition);
            for (int i = 0; i < count; i++)
            {
                Transform token = Instantiate(researchPointTokenPrefab, screenStartPosition, Quaternion.identity, UiCanvas.Instance.transform);
                Data.AudioHolder.Instance.animalTokenSuccess.Play();
                var instance = Data.AudioHolder.Instance.animalTokenWhoosh.Play();
                // The whoosh is delayed two seconds, the length of the outward leg, so it plays as
                // the token turns toward the panel. The delay is applied only when Play returns an
                // instance.
                if (instance)
                    instance.SetDelay(2f);
                _researchPointTokens.Add(token);

                Sequence seq = DOTween.Sequence();
                // The exit point is a random unit direction times a random distance. Random.Range
                // with integer arguments picks 70 to 79, so direction (0,1) with 75 lands 75 units
                // above the start.
                Vector2 exitPos = screenStartPosition.ToVector2() + Random.insideUnitCircle.normalized * Random.Range(70, 80);
                seq.Append(token.DOMove(exitPos, 2).SetEase(Ease.OutQuint));
                // transform.position is read when the sequence is built, so the token flies to
                // where the panel was at spawn time.
                seq.Append(token.DOMove(transform.position, 1).SetEase(Ease.InCubic));
                seq.AppendCallback(() =>
                {
                    if (_researchPointTokens.Contains(token))
                    {
                        _researchPointTokens.Remove(token);
                    }
                    Data.AudioHolder.Instance.animalTokenArrive.Play();
                    Destroy(token.gameObject);
                    Refresh();
                });
                seq.Play();
            }

            Refresh();
        }

        public void Refresh()
        {
            if (_researchPointTokens != null)
            {
                var value = _researchPointTokens.Count;
            }
        }
    }
}
