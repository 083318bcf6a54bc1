// Stand-in for UnityEngine.EventSystems.UIBehaviour: the MonoBehaviour base of every UI component; adds nothing but IsActive.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}
