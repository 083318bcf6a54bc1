/*
 * Represents one building button that lives in the pool grid or, as an instantiated copy, in a
 * loadout tier row. State decides what a click does: Unlocked selects, Locked asks the pool to
 * unlock, and Disabled ignores the click. Actions look for a BuildingPool parent first and fall
 * back to a LoadoutPanel parent, so the same component moves a building into the loadout from the
 * pool and back out from a row. SetState is the only writer of State and sets the lock, tint, cost
 * and icon looks to match.
 */
using System;
using Controller;
using Data;
using DG.Tweening;
using Framework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace WorldMap.UiHelpers
{

    public class BuildingPoolItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IComparable<BuildingPoolItem>
    {
        public enum ButtonState
        {
            Unlocked,
            Locked,
            Disabled
        }

        [SerializeField] protected Image outline;
        [SerializeField] private Color outlineHoverColour;
        [SerializeField] private Color outlineNormalColour;
        [SerializeField] private Color outlineDownColour;
        [SerializeField] protected Image lockImage;
        [SerializeField] private Color lockHoverColour;
        [SerializeField] private Color lockNormalColour;
        [SerializeField] protected Image iconImage;
        [SerializeField] protected Image innerTint;
        [SerializeField] protected Image costHolder;
        [SerializeField] protected TextMeshProUGUI cost;
        [SerializeField] protected Material lockedMaterial;
        [SerializeField] protected Image flash;
        public BuildingData buildingData;

        public ButtonState State { get; private set; }

        public int CompareTo(BuildingPoolItem other)
        {
            return 0;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            switch (State)
            {
                case ButtonState.Unlocked:
                    Select();
                    break;
                case ButtonState.Locked:
                    TryToUnlock();
                    break;
                case ButtonState.Disabled:
                    break;
                default:
                    // Any value outside the three members throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Disabled buttons get no press or hover feedback, but OnPointerExit still resets the
            // outline.
            if (State == ButtonState.Disabled)
                return;
            
            outline.color = outlineDownColour;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (State == ButtonState.Disabled)
                return;
            
            outline.color = outlineHoverColour;

            // Hovering also opens the shared info panel and moves the selection highlight over
            // this button.
            ShowInfoPanel(this);

            if (State == ButtonState.Locked)
            {
                lockImage.color = lockHoverColour;
                // Grows the lock to 1.25x over 0.2 s, and OnPointerExit tweens it back to 1.
                lockImage.transform.DOScale(1.25f * Vector3.one, 0.2f);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            outline.color = outlineNormalColour;
            if (State == ButtonState.Locked)
            {
                lockImage.color = lockNormalColour;
                lockImage.transform.DOScale(Vector3.one, 0.2f);
            }
        }

        public void ShowInfoPanel(BuildingPoolItem item)
        {
            // The pool parent wins; only when there is none does the loadout's pool reference
            // route the call, so placed copies still reach the info panel.
            var buildingPool = GetComponentInParent<BuildingPool>();
            if (buildingPool != null)
            {
                buildingPool.ShowInfoPanel(item);
                return;
            }

            var loadoutPanel = GetComponentInParent<LoadoutPanel>();
            if (loadoutPanel != null)
            {
                loadoutPanel.buildingPool.ShowInfoPanel(item);
            }
        }
        
        public void SetData(BuildingData data)
        {
            buildingData = data;
            iconImage.sprite = data.icon;
            cost.text = data.unlockCost.ToString();
        }

        public void SetState(ButtonState state)
        {
            // Locked shows the lock, tint, cost and an icon at 10% alpha. Disabled shows only the
            // tint and the locked material on a white icon. Unlocked sets the material to null so
            // the icon uses the default one.
            lockImage.enabled = state == ButtonState.Locked;
            innerTint.enabled = state == ButtonState.Locked || state == ButtonState.Disabled;
            costHolder.gameObject.SetActive(state == ButtonState.Locked);
            iconImage.material = state == ButtonState.Unlocked ? null : lockedMaterial;
            iconImage.color = state == ButtonState.Locked ? new Color(1f, 1f, 1f, 0.1f) : Color.white;

            State = state;
        }

        public void TryToUnlock()
        {
            var buildingPool = GetComponentInParent<BuildingPool>();
            // Without a pool parent, as for a copy in a loadout row, nothing happens.
            if (buildingPool)
            {
                buildingPool.UnlockBuilding(buildingData);
            }
        }

        public void PlayFlashVisual()
        {
            // The flash forces Unlocked, so it also serves as the visible step that makes a Locked
            // or Disabled button usable.
            SetState(ButtonState.Unlocked);
            transform.DOPunchScale(Vector3.one * -0.08f, 0.25f, 15, 2);
            flash.color = Color.white;
            flash.DOColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f);
        }

        public void Select()
        {
            var buildingPool = GetComponentInParent<BuildingPool>();
            if (buildingPool != null)
            {
                // From the pool, the button is added to the loadout; from a loadout row, the
                // placed copy is removed and its pool button restored.
                buildingPool.ReleaseBuilding(this);
            }
            else
            {
                var loadoutPanel = GetComponentInParent<LoadoutPanel>();
                if (loadoutPanel != null)
                {
                    loadoutPanel.ReleaseBuilding(this);
                }
            }
        }
    }
}
