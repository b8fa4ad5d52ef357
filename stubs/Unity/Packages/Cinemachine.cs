// Stand-in for the Cinemachine package: camera rigs keep their settings; no camera is driven and no blend ever runs.
using System;
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float FieldOfView;
    }

    public class CinemachineBlend
    {
        public float TimeInBlend { get; set; }

        public float Duration { get; set; }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        /// <summary>The Camera on the brain's own object.</summary>
        public Camera OutputCamera => GetComponent<Camera>();

        public CinemachineBlend ActiveBlend => null;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens;
    }

    public class CinemachineDollyCart : MonoBehaviour
    {
        public float m_Position;
    }

    public class CinemachineTargetGroup : MonoBehaviour
    {
        [Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
            public float radius;
        }

        public Target[] m_Targets = new Target[0];

        public void AddMember(Transform t, float weight, float radius) =>
            m_Targets = m_Targets.Append(new Target { target = t, weight = weight, radius = radius }).ToArray();
    }
}
