/*
 * Shows one spawn requirement of an animal, styled by its evaluation result, and explains it in
 * the shared hover popup. Init looks up the requirement by index in the animal's config. It picks
 * a question mark and cross for Wrong, or the requirement's own icon with a tick for Complete and
 * a circle for any other result. GetHoverString builds localized text keyed by the requirement's
 * class name, colours the requirement part and lets the requirement fill in its context. The popup
 * shows on pointer enter and hides on exit, except for exits in touch mode.
 */
using Data;
using Framework;
using Model;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;
using View.Animals;
using View.Handlers;
using View.Handlers.Selection;

namespace View.UiHelpers.AnimalInterface
{
    public class AnimalRequirementIcon : TouchablePopUp
    {
        public Sprite questionMark;
        public Sprite cross;
        public Sprite tick;
        public Sprite circle;
    
        public Color noneCol;
        public Color partialCol;
        public Color foundCol;
    
        public UnityEngine.UI.Image icon;
        public UnityEngine.UI.Image border;
        public UnityEngine.UI.Image pip;

        private AnimalType _animalType;
        private Data.AnimalConfig _animalConfig;
        private int _reqIdx;
        private AnimalRequirement.RequirementsEvalResult _reqState;

        /// <summary>
        /// Offset added to the icon's position when placing the hover popup.
        /// </summary>
        private Vector3 popupOffset = new Vector3(5, 5);
        public void Init(AnimalType animalType, int reqIndex, AnimalRequirement.RequirementsEvalResult reqState)
        {
            _animalType = animalType;
            _reqIdx = reqIndex;
            _animalConfig = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.animalConfigs[animalType];

            // reqIndex must fall within the config's requirement list; AnimalPingResult passes
            // each result's position in its results array.
            var req = _animalConfig.spawnRequirements.requirements[reqIndex];
            _reqState = reqState;

            // Set graphics
            if (_reqState == AnimalRequirement.RequirementsEvalResult.Wrong)
            {
                icon.sprite = questionMark;
                pip.sprite = cross;
                border.color = noneCol; 
            }
            else
            {
                // Any result other than Wrong reveals the requirement's own icon.
                icon.sprite = req.GetRequirementIcon();

                if (_reqState == AnimalRequirement.RequirementsEvalResult.Complete)
                {
                    pip.sprite = tick;
                    border.color = foundCol;
                }
                else
                {
                    // Any result that is neither Wrong nor Complete gets the circle and the
                    // partial colour.
                    pip.sprite = circle;
                    border.color = partialCol;
                }
                
            }
            
        }

        private string GetHoverString()
        {

            // Wrong gives one generic string and never reveals the requirement.
            if (_reqState == AnimalRequirement.RequirementsEvalResult.Wrong)
            {
                return MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault("Ui.Animals.RequirementsNone");
            }
            
            var req = _animalConfig.spawnRequirements.requirements[_reqIdx];
            // Example: an AnimalClimateParameterRequirement yields keys such as
            // Ui.Animals.Requirements.AnimalClimateParameterRequirement.Partial, which that class
            // then passes through EnrichStringKey.
            var reqKey = req.GetType().Name;
            
            var retryAsComplete = false;
            
            if (_reqState == AnimalRequirement.RequirementsEvalResult.Partial)
            {
                var strKey = "Ui.Animals.RequirementsPartial";
                var reqTypeKey = $"Ui.Animals.Requirements.{reqKey}.Partial";

                if (req is AnimalClimateParameterRequirement plantReq)
                {
                    reqTypeKey = plantReq.EnrichStringKey(reqTypeKey);
                }
                
                // The partial wording is used only if its key exists; otherwise the code falls
                // through to the complete wording below.
                if (MonoSingleton<Controller.StringsController>.Instance.ContainsKey(reqTypeKey))
                {
                    var rawStr = MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault(strKey);
                    var rawReqTypeStr = MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault(reqTypeKey);
                    // The type text is wrapped in a TextMeshPro colour tag in the partial colour,
                    // then formatted into the general template.
                    rawReqTypeStr = $"<color=#{partialCol.ToHex()}>{rawReqTypeStr}</color>";
                    return req.PopulateStringWithContext(string.Format(rawStr, rawReqTypeStr), AnimalRequirement.RequirementsEvalResult.Partial);
                }

                retryAsComplete = true;
            }

            if (_reqState == AnimalRequirement.RequirementsEvalResult.Complete || retryAsComplete)
            {
                var strKey = "Ui.Animals.RequirementsComplete";
                var reqTypeKey = $"Ui.Animals.Requirements.{reqKey}.Complete";
                var rawStr = MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault(strKey);

                if (req is AnimalClimateParameterRequirement plantReq)
                {
                    reqTypeKey = plantReq.EnrichStringKey(reqTypeKey);
                }
                
                var rawReqTypeStr = MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault(reqTypeKey);
                // Same wrapping as the partial case, but in the found colour.
                rawReqTypeStr = $"<color=#{foundCol.ToHex()}>{rawReqTypeStr}</color>";
                return req.PopulateStringWithContext(string.Format(rawStr, rawReqTypeStr), AnimalRequirement.RequirementsEvalResult.Complete);
            }

            // Reached only for results other than Wrong, Partial and Complete, which gives the
            // popup null text.
            return null;

        }


        protected override void OnPointerExitFunctions()
        {
            MonoSingleton<UIHandler>.Instance.hoverPopup.Hide();
        }
        
        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            MonoSingleton<UIHandler>.Instance.hoverPopup.ShowAtPosition(transform.position + popupOffset, GetHoverString(),
                null,
                0f, 0.5f);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(null);

            // In touch mode the popup stays open after the pointer exits.
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                return;
            }
            
            OnPointerExitFunctions();
        }
    }
}
