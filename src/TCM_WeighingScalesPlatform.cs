using System.Collections.Generic;
using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// Weighing scales of two pans; each pan knows the weights (ice blocks) resting on it
    /// </summary>
    public class TCM_WeighingScalesPlatform : MonoBehaviour
    {
        public enum PlatformType { Left, Right }

        [Header("Pans")]
        public BoxCollider2D LeftPan;
        public BoxCollider2D RightPan;

        [Header("Weights")]
        /// the layers of what weighs on a pan
        public LayerMask WeightLayer;
        /// how far above a pan's top a weight still rests on it
        public float RestDistance = 0.2f;

        /// <summary>
        /// Returns the weights resting on a pan: what crosses the line RestDistance above its top
        /// </summary>
        public virtual List<GameObject> GetWeights(PlatformType platformType)
        {
            Bounds pan = (platformType == PlatformType.Left ? LeftPan : RightPan).bounds;
            List<GameObject> weights = new List<GameObject>();

            // One ray along the line RestDistance above the pan, across its width: a pan spanning
            // x 2..5 with top 1 casts from (2, 1.2) for 3 units. An object with several colliders
            // on that line is listed once per collider.
            foreach (RaycastHit2D hit in Physics2D.RaycastAll(new Vector2(pan.min.x, pan.max.y + RestDistance), Vector2.right, pan.size.x, WeightLayer))
            {
                weights.Add(hit.collider.gameObject);
            }
            return weights;
        }
    }
}
