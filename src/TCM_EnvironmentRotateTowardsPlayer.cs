using MoreMountains.CorgiEngine;
using UnityEngine;

namespace SyviNo
{
	/// <summary>
	/// Turns its object (a turret) toward the player while the player is within its detection radius
	/// </summary>
	public class TCM_EnvironmentRotateTowardsPlayer : MonoBehaviour
	{
		[Header("Detection")]
		/// the distance within which the object follows the player; 0 keeps it still
		public float DetectionRadius = 100f;

		protected virtual void Update()
		{
			Character player = LevelManager.Instance.Players.Count > 0 ? LevelManager.Instance.Players[0] : null;
			if (player == null)
			{
				return;
			}

			Vector2 toPlayer = player.transform.position - transform.position;
			// Outside the radius the object keeps its last rotation.
			if (toPlayer.magnitude <= DetectionRadius)
			{
				// Atan2 measures from +x, so the object's right axis ends up pointing at the
				// player.
				transform.rotation = Quaternion.AngleAxis(Mathf.Atan2(toPlayer.y, toPlayer.x) * Mathf.Rad2Deg, Vector3.forward);
			}
		}
	}
}
