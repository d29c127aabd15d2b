/*
 * Turns the vampire's thrown sword into a projectile that can be killed. When its health runs out
 * it stops moving and registers itself with the owning vampire through VampireSword. Destroy
 * unsubscribes and clears that link if it still points here.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace SyviNo
{
    public class TCM_037VampireSword : Projectile
    {
        protected TCM_037VampireAI _vampireOwner;
        protected Health _health;
        protected bool _isAlive;

		protected override void Initialization()
		{
            base.Initialization();

            if(_health == null)
            {
                _health = GetComponent<Health>();
            }
            // Revived on every initialization so a reused sword starts alive.
            _health.Revive();
            _health.OnDeath += OnDeath;
            _isAlive = true;
        }

        public override void Destroy()
		{
			base.Destroy();
            _health.OnDeath -= OnDeath;
            // Clears the vampire's reference only if it is still this sword.
            if(_vampireOwner != null && _vampireOwner.VampireSword == this)
            {
                _vampireOwner.VampireSword = null;
            }
        }

		protected virtual void OnDeath()
		{
			_isAlive = false;
            _vampireOwner = _owner.GetComponent<TCM_037VampireAI>();
			_vampireOwner.VampireSword = this;
        }

		public override void Movement()
		{
            // A dead sword stays where it fell for pickup.
            if (_isAlive)
            {
                base.Movement();
            }
        }
	}
}
