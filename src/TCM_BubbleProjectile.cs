/*
 * Moves a projectile along its direction with a sine wobble on y: the phase advances by YSpeed per
 * second and the height is YAmplitude / 10.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace SyviNo
{
    public class TCM_BubbleProjectile : Projectile
    {
        [Header("Y Settings")] 
        public float YAmplitude;
        public float YSpeed;
        
        private Vector3 waveOffset = Vector3.zero;
        
        private float elapsedTime = 0;
        
        public override void Movement()
        {
            elapsedTime += (Time.deltaTime * YSpeed);
            waveOffset.y = ((YAmplitude / 10f) * Mathf.Sin(elapsedTime));
            // The offset is added before scaling by Speed, so the wobble grows as the projectile
            // accelerates.
            _movement = (Direction + waveOffset) * (Speed / 10f) * Time.deltaTime;
            transform.Translate(_movement);
            Speed += Acceleration * Time.deltaTime;
        }
    }
}
