/*
 * Builds small scenes through the Scene helper and gives an AI character an AIBrain whose states
 * and transitions are wired from TCM actions and decisions. Each test then advances EngineLoop and
 * checks where the character went, which way it faces, its animator flag and the damage it caused.
 * The lambda passed to Scene.Character adds the components, and the test reads them back
 * afterwards.
 */
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using SyviNo;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Job C8: the AI brain pieces, run by an AIBrain on a character as a scene sets them.</summary>
    public class AIBrainTests : EngineTest
    {
        /// <summary>
        /// Copies the actions and transitions into new lists. A state given no transitions, as in
        /// the melee test, gets an empty list rather than null.
        /// </summary>
        static AIState State(string name, AIAction[] actions, params AITransition[] transitions)
        {
            return new AIState { StateName = name, Actions = new List<AIAction>(actions), Transitions = new List<AITransition>(transitions) };
        }

        [Fact]
        public void PatrolTurnsAtTheWallAndAtTheLedgeAndHoldsItsWalkAnimation()
        {
            // The wall is centred at x = 3.5 and is 1 wide, so its left face is at x = 3, ahead of
            // the guard, which starts at x = 0.
            Scene.Floor(12f);
            Scene.Block(new Vector2(3.5f, 1f), new Vector2(1f, 2f), "Wall");
            Animator animator = null;
            GameObject guard = Scene.Character("Guard", Vector2.zero, Scene.EnemyLayer, Character.CharacterTypes.AI, go =>
            {
                animator = go.GetComponent<Animator>();
                var walk = go.AddComponent<TCM_AIActionPlayAnimation>();
                walk.AnimationParameter = "Walking";
                var turn = go.AddComponent<TCM_AIActionChangeDirection>();
                var wall = go.AddComponent<TCM_AIDecisionDetectObstacle>();
                var hole = go.AddComponent<TCM_AIDecisionDetectHole>();
                // Either decision sends Walk to Turn. Turn returns to Walk only once the hole
                // decision is false again, so the Walk state's walk action is not running while
                // Turn lasts.
                go.AddComponent<AIBrain>().States = new List<AIState>
                {
                    State("Walk", new AIAction[] { walk },
                        new AITransition { Decision = wall, TrueState = "Turn" }, new AITransition { Decision = hole, TrueState = "Turn" }),
                    State("Turn", new AIAction[] { turn }, new AITransition { Decision = hole, FalseState = "Walk" }),
                };
            });
            var character = guard.GetComponent<Character>();
            var movement = guard.GetComponent<CharacterHorizontalMovement>();
            bool stoppedWalking = false, turnedAtWall = false;
            float leftmost = 0f;

            for (int frame = 0; frame < 180; frame++)
            {
                // The test pushes the guard each frame in the direction it faces; the brain only
                // has to flip that facing and set the animation flag.
                movement.SetHorizontalMove(character.IsFacingRight ? 1f : -1f);
                EngineLoop.Step();
                // Records that Walking dropped to false at least once after the first six frames,
                // which the Turn state, having no walk action, is expected to cause.
                stoppedWalking |= frame > 5 && !animator.GetBool("Walking");
                // Facing left while still right of x = 2 can only mean the guard turned near the
                // wall, whose face is at x = 3.
                turnedAtWall |= !character.IsFacingRight && guard.transform.position.x > 2f;
                leftmost = Mathf.Min(leftmost, guard.transform.position.x);
            }

            Assert.True(turnedAtWall);
            Assert.True(stoppedWalking);
            Assert.True(character.IsFacingRight);
            // After the wall it walks left, so never passing x = -6 shows it turned again at the
            // ledge instead of walking off. The height of 0.5 confirms it is still standing on the
            // floor.
            Assert.True(leftmost > -6f);
            Assert.Equal(0.5f, guard.transform.position.y, 0.01f);
            // After 180 frames and two turns, the guard should be facing right and in Walk again.
            Assert.True(animator.GetBool("Walking"));
        }

        [Fact]
        public void MeleeActionFacesTheTargetAndHitsIt()
        {
            Scene.Floor();
            // The player is 1.5 to the left of the brute, which sets off facing right, so turning
            // is required before the hit can land.
            Character player = Scene.Player(new Vector2(-1.5f, 0f));
            int health = player.GetComponent<Health>().CurrentHealth;
            GameObject brute = Scene.Character("Brute", Vector2.zero, Scene.EnemyLayer, Character.CharacterTypes.AI, go =>
            {
                Scene.Melee(go, Scene.PlayerMask);
                var melee = go.AddComponent<TCM_AIActionMelee>();
                var brain = go.AddComponent<AIBrain>();
                brain.Target = player.transform;
                brain.States = new List<AIState> { State("Attack", new AIAction[] { melee }) };
            });

            // Half a second of simulated time is enough for the melee action to turn the brute and
            // strike once.
            EngineLoop.Run(0.5f);

            Assert.False(brute.GetComponent<Character>().IsFacingRight);
            Assert.True(player.GetComponent<Health>().CurrentHealth < health);
        }
    }
}
