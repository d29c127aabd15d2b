using System.Collections;
using MoreMountains.Tools;
using UnityEngine;

namespace SyviNo
{
	/// <summary>
	/// Nothing on here to touch, this is the basic template for all the Enemies
	/// Game Designers are allowed to add more if it is neccesary
	/// </summary>
	public class TCM_000TemplateEnemyAI : TCM_EnemyAI
	{
		public enum AIBehavior { IDLE, WALK };
		
		[Header("Idle")]
		public float DetectRadius = 5f;
		public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
		public float MinDirectionChangeDistance = 3f;																																																																		
		public float IdleDuration = 3f;
		public LayerMask TargetLayer;                                              /// the layer we want to check collisions with

		protected AIBehavior behavior;
		protected override void Initialization()
		{
			base.Initialization();
		}
		
		protected override IEnumerator BehaviorRoutine()
		{
			behavior = AIBehavior.IDLE;
			Vector2 moveDirection = Vector2.right;
			Vector2 playerDirection = Vector2.right;
			Vector2 previousPlayerDirection = playerDirection;
			float idleTime = Time.time;
			while (true)
			{
				// While uninitialised or inactive, the enemy stands still and restarts from IDLE.
				if (!_isInit || !IsActivated())
				{
					behavior = AIBehavior.IDLE;
					Move(Vector2.zero);
					yield return null;
					continue;
				}
				var currentTime = Time.time;
				switch (behavior)
				{
					case AIBehavior.IDLE:
						Move(Vector2.zero);
						if (currentTime - idleTime > IdleDuration)
						{
							// Detection is tried only after IdleDuration has passed since
							// idleTime.
							if (DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
							{
								behavior = AIBehavior.WALK;
							}
						}
						break;
					
					case AIBehavior.WALK:
						Move(moveDirection);
						playerDirection = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;
						// The enemy turns only when the player has crossed to its other side and
						// is at least MinDirectionChangeDistance away. At the default of 3, a
						// player 2 units behind does not turn it.
						if (playerDirection != previousPlayerDirection)
						{
							if (Mathf.Abs(_player.transform.position.x - transform.position.x) >= MinDirectionChangeDistance)
							{
								previousPlayerDirection = playerDirection;
								if (_player.transform.position.x < transform.position.x)
								{
									moveDirection = Vector2.left;
								}
								else
								{
									moveDirection = Vector2.right;
								}
							}
						}

						// A wall on the facing side sends it back the other way.
						if (_controller.State.IsCollidingLeft && !_character.IsFacingRight)
						{
							moveDirection = Vector2.right;
						}
						else if (_controller.State.IsCollidingRight && _character.IsFacingRight)
						{
							moveDirection = Vector2.left;
						}
						break;
				}
				yield return null;
			}
		}
		
		/// <summary>
		/// Draws active direction of enemy field of view and the colliders hit
		/// </summary>
		protected virtual void OnDrawGizmosSelected()
		{
			// detect wall
			DrawDetectionRadiusGizmo(Color.yellow,DetectRadius, DetectionOriginOffset);       
		}

	}

}
