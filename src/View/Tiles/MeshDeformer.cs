/*
 * Empty Unity component with no behaviour of its own.
 */
using UnityEngine;

namespace View.Tiles
{
    public class MeshDeformer : MonoBehaviour
    {
    }
}
