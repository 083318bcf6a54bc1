/*
 * Tags a scene object with a Model.Type value, set in the inspector or from code.
 */
using Model;
using UnityEngine;

namespace Lib
{
    public class TypeComponent : MonoBehaviour
    {
        public Type type;
    }
}
