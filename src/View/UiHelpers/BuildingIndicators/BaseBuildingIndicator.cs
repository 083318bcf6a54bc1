/*
 * Base for labels that float over a building on screen. Populate links the label to a building;
 * Update then re-projects the building's recycling arrow point plus an offset every frame and
 * calls the overridable SetText. A static handbook event fades the label out when the handbook
 * opens and back in when it closes.
 */
using Framework;
using Model;
using UnityEngine;
using UnityEngine.UI;
using Utils.UiAnimation;

using View.Buildings;
using View.HandbookPrototype;

namespace View.UiHelpers.BuildingIndicators
{
    public class BaseBuildingIndicator : MonoBehaviour
    {
        [SerializeField] protected TMPro.TextMeshProUGUI text;
        [SerializeField] protected Image icon;
        protected ViewBuilding viewBuilding;

        protected Vector3 offset;
        private UiTweener tweener;
        private void Awake()
        {
            tweener = GetComponent<UiTweener>();

            // The handler is attached to a static event, so OnDestroy must detach it or the event
            // would keep calling into a destroyed object.
            HandbookHandler.HandbookOpened += OnHandbookOpened;
        }

        private void OnDestroy()
        {
            HandbookHandler.HandbookOpened -= OnHandbookOpened;
        }

        private void OnHandbookOpened(bool open)
        {
            if (open)
            {
                tweener.Hide(doMove: false, instant: false);
            } else
            {
                tweener.Show();
            }
        }

        public virtual void Populate(ViewBuilding vB, Vector3 ofs)
        {
            viewBuilding = vB;
            gameObject.transform.position = Camera.main.WorldToScreenPoint(viewBuilding.recyclingArrowPoint.position) + offset;
            tweener.Show();
            // Registers this label on the building so the building side can reach its indicator.
            vB.buildingStatusIndicator = this;
            offset = ofs;
            // The offset is added to the world point before projection, so it is measured in world
            // units rather than pixels.
            SetPosition();
        }

        void Update()
        {
            // Unity's null check is also true for a destroyed building, so the label removes
            // itself once its building is gone.
            if (viewBuilding == null)
            {
                Destroy(gameObject);
                return;
            }
            SetPosition();
            SetText();
        }

        void SetPosition()
        {
            transform.position = Camera.main.WorldToScreenPoint(viewBuilding.recyclingArrowPoint.position + offset);
        }

        protected virtual void SetText()
        {
        }
    }
}
