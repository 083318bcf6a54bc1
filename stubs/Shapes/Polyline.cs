// Stand-in for the Shapes plug-in's Polyline: a line component that keeps its colour and points; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Shapes
{
    public class Polyline : MonoBehaviour
    {
        [SerializeField] Color color = Color.white;
        [SerializeField] List<Vector3> points = new List<Vector3>();

        public Color Color
        {
            get => color;
            set => color = value;
        }

        public void SetPoints(IEnumerable<Vector3> newPoints)
        {
            points = new List<Vector3>(newPoints);
        }
    }
}
