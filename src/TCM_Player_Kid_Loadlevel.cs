/*
 * Level finisher for a player object that ends the level once health falls to TriggerHealth. The
 * hit then makes the player invulnerable, starts the base next-level coroutine, enables pausing
 * and plays the "Faint" animation. Two public methods stop and restore input together with
 * invulnerability.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace SyviNo
{
    public class TCM_Player_Kid_Loadlevel : FinishLevel
    {
        public int TriggerHealth;

        TCM_Player _player;

        TCM_Health _health;

        Animator anim;
        TCM_Health health;

        void Start ()
        {
            _player = GetComponent<TCM_Player>();
            _health = GetComponent<TCM_Health>();
            anim = GetComponent<Animator>();
            health = GetComponent<TCM_Health>();
            // Both health fields hold the same component; hits drive the threshold check.
            health.OnHit += CheckHealth;
        }

        public void CheckHealth()
        {
            // With TriggerHealth 20, a hit leaving 15 triggers; the invulnerability set next
            // blocks further hits from triggering again.
            if (health.CurrentHealth <= TriggerHealth)
            {
                health.Invulnerable = true;
                StartCoroutine(GoToNextLevelCoroutine());
                GetComponent<TCM_Player>().EnablePause(true);
                anim.SetTrigger("Faint");
            }
        }

        public void TCM_KidStopInput()
        {
            if (_player != null)
            {
                _player.Move(Vector2.zero);
                _player.DisableInput();
                // Input loss and invulnerability are toggled together, and both are undone in
                // TCM_KidStartInput.
                _health.Invulnerable = true;
            }
        }

        public void TCM_KidStartInput()
        {
            if (_player != null)
            {
                _player.EnableInput();
                _health.Invulnerable = false;
            }
        }
    }
}
