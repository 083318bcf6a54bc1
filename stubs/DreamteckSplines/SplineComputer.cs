// Stand-in for Dreamteck Splines' SplineComputer and mesh generators: a spline component that keeps its points and the users subscribed to it; meshes are not built.
using System.Collections.Generic;
using UnityEngine;

namespace Dreamteck.Splines
{
    public class SplineComputer : MonoBehaviour
    {
        public enum Space { World, Local }

        public Space space = Space.World;
        readonly Spline _spline = new Spline(Spline.Type.Cubic);
        internal readonly List<SplineUser> subscribers = new List<SplineUser>();

        public int sampleRate
        {
            get => _spline.sampleRate;
            set => _spline.sampleRate = value;
        }

        public Spline.Type type
        {
            get => _spline.type;
            set => _spline.type = value;
        }

        public void SetPoints(SplinePoint[] points, Space space = Space.World)
        {
            var copy = (SplinePoint[])points.Clone();
            // Points given in world space are kept in the computer's own space.
            if (space == Space.World && this.space == Space.Local)
            {
                for (int i = 0; i < copy.Length; i++)
                {
                    copy[i].position = transform.InverseTransformPoint(copy[i].position);
                    copy[i].tangent = transform.InverseTransformPoint(copy[i].tangent);
                    copy[i].tangent2 = transform.InverseTransformPoint(copy[i].tangent2);
                }
            }
            _spline.points = copy;
        }

        public SplineUser[] GetSubscribers()
        {
            subscribers.RemoveAll(u => u == null);
            return subscribers.ToArray();
        }
    }

    /// <summary>A component that follows a SplineComputer; setting <see cref="spline"/> subscribes it.</summary>
    public class SplineUser : MonoBehaviour
    {
        SplineComputer _spline;

        public SplineComputer spline
        {
            get => _spline;
            set
            {
                if (_spline == value) return;
                if (_spline != null) _spline.subscribers.Remove(this);
                _spline = value;
                if (_spline != null && !_spline.subscribers.Contains(this)) _spline.subscribers.Add(this);
            }
        }
    }

    /// <summary>
    /// In this stub a mesh generator only holds its settings and subscribes to a spline.
    /// Dreamteck's generators build a mesh from the spline into the required MeshFilter, and
    /// nothing here does that.
    /// </summary>
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class MeshGenerator : SplineUser
    {
        public Vector3 offset;
        public float size = 1f;
    }

    public class TubeGenerator : MeshGenerator
    {
        public enum CapMethod { None, Flat, Round }

        public int sides = 12;
        public CapMethod capMode = CapMethod.None;
    }

    public class PathGenerator : MeshGenerator
    {
        public int slices = 1;
        public bool useShapeCurve;
        public AnimationCurve shape;
    }
}
