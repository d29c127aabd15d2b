using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// A camera shake preset: how the cameras shake, and how far from its source the shake still reaches
    /// </summary>
    [CreateAssetMenu(fileName = "Camera Shake", menuName = "SyviNo/Camera Shake", order = 1)]
    public class TCM_CameraShakeObj : ScriptableObject
    {
        [Header("Shake")]
        public int NumberOfShakes = 2;
        public Vector3 ShakeAmount = Vector3.one;
        public Vector3 RotationAmount = Vector3.one;
        public float Distance = 0.1f;
        public float Speed = 50f;
        public float Decay = 0.2f;

        [Header("Falloff")]
        /// beyond this distance between the source and the camera, the shake is gone
        public float FalloffDistance = 20f;

        /// <summary>
        /// Returns the shake, weaker the farther the source is from the camera (distance on the 2D plane)
        /// </summary>
        public virtual Thinksquirrel.CShake.CameraShake.ShakeInfo GetCameraShakeInfoWithFalloff2D(Vector3 sourcePosition, Vector3 cameraPosition)
        {
            // Casting to Vector2 drops z, so the camera's depth offset does not weaken the shake.
            float distance = Vector2.Distance(sourcePosition, cameraPosition);
            // With FalloffDistance 20, a source 5 away gives strength 0.75, and one at 20 or
            // beyond gives 0. A zero or negative FalloffDistance means full strength everywhere.
            float strength = FalloffDistance > 0f ? Mathf.Clamp01(1f - distance / FalloffDistance) : 1f;

            return new Thinksquirrel.CShake.CameraShake.ShakeInfo
            {
                NumberOfShakes = NumberOfShakes,
                ShakeAmount = ShakeAmount * strength,
                RotationAmount = RotationAmount * strength,
                Distance = Distance * strength,
                Speed = Speed,
                Decay = Decay
            };
        }
    }
}
