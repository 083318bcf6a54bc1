/*
 * Base for animal placement requirements. Each subclass grades a context as Wrong, Partial or
 * Complete and fills a localized description with its own arguments, while this class supplies the
 * requirement's icon.
 */
using Data;
using Framework;
using Model;
using UnityEngine;
using UnityEngine.Serialization;
using Type = Model.Type;

namespace View.Animals
{
    public abstract class AnimalRequirement
    {
        public enum RequirementsEvalResult
        {
            Wrong, Partial, Complete
        }

        /// <summary>
        /// FormerlySerializedAs lets data saved under the name useTypeIcon load into this field.
        /// </summary>
        [SerializeField, FormerlySerializedAs("useTypeIcon")]
        protected bool useTypeOverride = false;

        public abstract RequirementsEvalResult EvaluateRequirement(AnimalRequirementsContext context);
        
        #region Sprite

        [SerializeField]
        private Type typeForIcon;
        [SerializeField]
        private Sprite requirementIcon;

        /// <summary>
        /// When useTypeOverride is set, the sprite for typeForIcon is looked up on every call and
        /// stored in requirementIcon, replacing the assigned sprite. Otherwise the assigned sprite
        /// is returned.
        /// </summary>
        public Sprite GetRequirementIcon()
        {
            if (useTypeOverride)
            {
                requirementIcon = ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetSpriteForType(typeForIcon);
            }
            return requirementIcon;
        }
        #endregion
        
        public abstract string PopulateStringWithContext(string locString, RequirementsEvalResult reqResult);
    }
}
