/*
 * Holds a base animator controller asset path; RequireComponent keeps a ViewAnimalIndividual on
 * the same object.
 */
using Model;
using UnityEngine;

namespace View.Animals
{
    [RequireComponent(typeof(ViewAnimalIndividual))]
    public class AnimalAnimationControllerGenerator : MonoBehaviour
    {
        public static readonly string BaseControllerPath = "Assets/Resources/Animals/Animation/super.controller";
    }
}
