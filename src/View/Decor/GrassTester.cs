using UnityEngine;
using View.Animals;
using View.Handlers;
using View.Handlers.Gameplay;

namespace View.Decor {
    /// <summary>
    /// Empty component with no fields and no behaviour.
    /// </summary>
    public class GrassTester : MonoBehaviour {}
}
