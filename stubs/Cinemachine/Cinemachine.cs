// Stand-in for Cinemachine (CinemachineImpulseSource, CinemachineTargetGroup): not the real
// Cinemachine. No camera moves: impulses are kept as generated, target groups keep their members.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineImpulseSource : MonoBehaviour
    {
        /// <summary>Stand-in only: each impulse generated, with where it came from and its velocity.</summary>
        public readonly List<(Vector3 position, Vector3 velocity)> GeneratedImpulses = new List<(Vector3, Vector3)>();

        public void GenerateImpulse() { GenerateImpulseAt(transform.position, Vector3.down); }
        public void GenerateImpulseAt(Vector3 position, Vector3 velocity) { GeneratedImpulses.Add((position, velocity)); }
    }

    public class CinemachineTargetGroup : MonoBehaviour
    {
        public struct Target
        {
            public Transform target;
            public float weight, radius;
        }

        public List<Target> m_Targets = new List<Target>();

        public int FindMember(Transform t) { return m_Targets.FindIndex(m => m.target == t); }
        public void AddMember(Transform t, float weight, float radius)
        {
            if (FindMember(t) < 0) m_Targets.Add(new Target { target = t, weight = weight, radius = radius });
        }
        public void RemoveMember(Transform t) { m_Targets.RemoveAll(m => m.target == t); }
    }
}
