// Stand-in for the WhiteCat toolkit's paths (WhiteCat.Paths): cubic Bezier paths with their arc length, and movers
// that place their objects at `distance` along a path (clamped to the ends of an open path).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WhiteCat.Paths
{
    public enum RotationOrientation { Tangent }
    public enum RotationSpace { World }

    // How objects moved along the path turn: Tangent faces them along the path, in world space.
    public class RotationKeyframeList : MonoBehaviour
    {
        public RotationOrientation orientation;
        public RotationSpace space;
    }

    public class BezierPath : MonoBehaviour
    {
        [Serializable]
        private class Node { public Vector3 middle, forward, back; } // local space; tangents relative to middle

        const int Samples = 64; // chords per segment for the arc length table

        // A new path holds two nodes, as in WhiteCat.
        [SerializeField] private List<Node> _nodes = new List<Node>
        {
            new Node { middle = new Vector3(-1, 0, 0), forward = new Vector3(1, 0, 0), back = new Vector3(-1, 0, 0) },
            new Node { middle = new Vector3(1, 0, 0), forward = new Vector3(1, 0, 0), back = new Vector3(-1, 0, 0) },
        };
        // Stand-in only: a closed path runs from its last node back to the first (set by the host's scene builder).
        public bool circular;
        private float[] _table; // cumulative local arc length at each sample

        // Arc length in local units (the path's transform is expected to be unscaled).
        public float length { get { Build(); return _table[_table.Length - 1]; } }

        // broken (independent tangents) changes nothing here: both tangents are always taken as given.
        public void InsertNode(int index, Vector3 middle, Vector3 forwardTangent, Vector3 backTangent, bool broken, Space space)
        {
            var n = new Node { middle = middle, forward = forwardTangent, back = backTangent };
            if (space == Space.World)
            {
                n.middle = transform.InverseTransformPoint(middle);
                n.forward = transform.InverseTransformPoint(middle + forwardTangent) - n.middle;
                n.back = transform.InverseTransformPoint(middle + backTangent) - n.middle;
            }
            _nodes.Insert(index, n);
            _table = null;
        }

        public void RemoveNode(int index) { _nodes.RemoveAt(index); _table = null; }

        int Segments => circular ? _nodes.Count : _nodes.Count - 1;

        // Point (or, with derivative, direction) at t in 0..1 on a segment, in local space.
        Vector3 Local(int segment, float t, bool derivative = false)
        {
            Node a = _nodes[segment], b = _nodes[(segment + 1) % _nodes.Count];
            Vector3 p0 = a.middle, p1 = a.middle + a.forward, p2 = b.middle + b.back, p3 = b.middle;
            float u = 1 - t;
            if (derivative) return (p1 - p0) * (3 * u * u) + (p2 - p1) * (6 * u * t) + (p3 - p2) * (3 * t * t);
            return p0 * (u * u * u) + p1 * (3 * u * u * t) + p2 * (3 * u * t * t) + p3 * (t * t * t);
        }

        void Build()
        {
            int samples = Math.Max(Segments, 0) * Samples + 1;
            if (_table != null && _table.Length == samples) return;
            _table = new float[samples];
            for (int i = 1; i < samples; i++)
            {
                int seg = (i - 1) / Samples;
                float t = (float)((i - 1) % Samples) / Samples;
                _table[i] = _table[i - 1] + (Local(seg, t + 1f / Samples) - Local(seg, t)).magnitude;
            }
        }

        // World point and direction at a distance along the path (wrapped on a circular path, clamped on an open one).
        internal void Evaluate(float distance, out Vector3 point, out Vector3 tangent)
        {
            Build();
            if (Segments <= 0)
            {
                point = transform.TransformPoint(_nodes.Count > 0 ? _nodes[0].middle : Vector3.zero);
                tangent = Vector3.zero;
                return;
            }
            float len = _table[_table.Length - 1];
            distance = circular && len > 0 ? (distance % len + len) % len : Mathf.Clamp(distance, 0, len);
            int i = Array.BinarySearch(_table, distance);
            i = Mathf.Clamp(i < 0 ? ~i : i, 1, _table.Length - 1);
            float span = _table[i] - _table[i - 1];
            float s = (i - 1 + (span > 0 ? (distance - _table[i - 1]) / span : 1)) / Samples;
            int seg = Math.Min((int)s, Segments - 1);
            point = transform.TransformPoint(Local(seg, s - seg));
            tangent = transform.rotation * Local(seg, s - seg, true);
        }
    }

    public class MoveAlongPath : MonoBehaviour
    {
        [Serializable]
        private class Moving { public RotationKeyframeList rotation; public Transform target; }

        [SerializeField] private BezierPath _path;
        [SerializeField] private float _distance;
        [SerializeField] private List<Moving> _moving = new List<Moving>();

        public BezierPath path { get => _path; set { _path = value; Place(); } }

        // Setting it places the moving objects; on an open path it stays within [0, length].
        public float distance
        {
            get => _distance;
            set
            {
                _distance = _path != null && !_path.circular ? Mathf.Clamp(value, 0, _path.length) : value;
                Place();
            }
        }

        // The target follows the path; rotation (may be null) turns it along the tangent.
        public void AddMovingObject(RotationKeyframeList rotation, Transform target)
        {
            _moving.Add(new Moving { rotation = rotation, target = target });
            Place();
        }

        public void RemoveMovingObject(Component target) => _moving.RemoveAll(m => m.target == target.transform);

        void Place()
        {
            if (_path == null) return;
            _path.Evaluate(_distance, out var point, out var tangent);
            foreach (var m in _moving)
            {
                if (m.target == null) continue;
                m.target.position = point;
                if (m.rotation != null && tangent.sqrMagnitude > 0) m.target.rotation = Quaternion.LookRotation(tangent);
            }
        }
    }

    // Advances distance by speed each frame (scaled time) while enabled.
    public class MoveAlongPathWithSpeed : MoveAlongPath
    {
        [SerializeField] private float _speed;

        public float speed { get => _speed; set => _speed = value; }

        void Update() => distance += _speed * Time.deltaTime;
    }
}
