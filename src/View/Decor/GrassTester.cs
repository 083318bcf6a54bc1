/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using View.Animals;
using View.Handlers;

namespace View.Decor {
    public class GrassTester : MonoBehaviour {}
}
