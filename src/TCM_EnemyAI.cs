/*
 * Declares an enemy AI that takes all its behaviour from TCM_EntityAI.
 */
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;

namespace SyviNo
{
	public class TCM_EnemyAI : TCM_EntityAI
	{
	}
}
