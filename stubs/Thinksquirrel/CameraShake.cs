// Stand-in for Thinksquirrel's Camera Shake (CShake): not the real asset. No camera moves: each
// CameraShake component (on a camera) keeps every shake it was given.
using System.Collections.Generic;
using UnityEngine;

namespace Thinksquirrel.CShake
{
    public class CameraShake : MonoBehaviour
    {
        /// <summary>One shake: how many times, how far and how fast the camera moves and turns.</summary>
        public struct ShakeInfo
        {
            public int NumberOfShakes;
            public Vector3 ShakeAmount;
            public Vector3 RotationAmount;
            public float Distance;
            public float Speed;
            public float Decay;
        }

        /// <summary>Stand-in only: the shakes this camera was given.</summary>
        public readonly List<ShakeInfo> Shakes = new List<ShakeInfo>();

        /// <summary>Shakes every camera that has a CameraShake.</summary>
        public static void ShakeAll(ShakeInfo shake)
        {
            foreach (CameraShake camera in FindObjectsOfType<CameraShake>()) camera.Shakes.Add(shake);
        }
    }
}
