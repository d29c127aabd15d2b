/*
 * On each enable, waits Delay seconds and then shakes all cameras using the assigned shake asset,
 * with falloff computed from this object's position relative to the main camera. Without an asset
 * nothing happens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SyviNo
{
    public class TCM_PlayCameraShake : MonoBehaviour
    {
        public TCM_CameraShakeObj CameraShake;

        public float Delay;

        private void Start()
        {
        }

        private void Update()
        {
        }

        private void OnEnable()
        {
            StartCoroutine(ApplyCameraShake());
        }

        IEnumerator ApplyCameraShake()
        {
            yield return new WaitForSeconds(Delay);
            
            if (CameraShake)
            {
                Thinksquirrel.CShake.CameraShake.ShakeAll(CameraShake.GetCameraShakeInfoWithFalloff2D(transform.position, Camera.main.transform.position));
            }
        }
    }
}
