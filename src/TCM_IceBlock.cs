using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;

namespace SyviNo
{
    /// <summary>
    /// A falling ice block. While airborne it moves along its PathedProjectile and its child
    /// DamageOnTouch is active. Once grounded, both are switched off and the landing effects run.
    /// </summary>
    [RequireComponent(typeof(PathedProjectile))]
    [RequireComponent(typeof(BoxCollider2D))]
    public class TCM_IceBlock : MovingPlatformFree
    {
        [Header("GroundChecking")]
        public float GroundedRaycastOffset;                         // Used for ground checking
        public float GroundedRaycastLength;                         // Used for ground checking
        public LayerMask GroundedLayerMask;                         // What layers should the ice block check for ground collisions with

        #region Sounds
        private FMODUnity.StudioEventEmitter sound;
        #endregion Sounds

        // Protected Declares
        protected DamageOnTouch _damageOnTouch;                     // Used to plug in Ice Column Bottom Damage for Enemies
        protected PathedProjectile _pathedProjectile;               // Used to disable movement after landing on the ground
        protected BoxCollider2D _boxCollider;                       // Used for Collider Bounds for ground checking
        protected Vector2 _centerColliderBounds;                    // Positioning used in ground checking
        protected Vector3 _leftColliderBounds;                      // Positioning used in ground checking for the front left cross sectionof the ice block
        protected Vector3 _rightColliderBounds;                     // Positioning used in ground checking for the front rght cross sectionof the ice block

        protected bool Grounded;                                    // The bool used to determien if the ice block is grounded
        private bool b_LandingVfx;                                  // The bool used to play landing FX and adjust sorting order

        [Header("CrackImage")]
        public Sprite iceBlock_CrackSprite;                         // The sprite to use when projectile impales some object and need to crack the ice on the block

        private SpriteRenderer IceBlockBtm;                         // Reference of the bottom segment of the ice block used to layer correctly on landing                 

        public MMFeedbacks _LandingVFXFeedback;                     // When ice blocks hit the ground this plays VFX

        protected override void Awake()
        {
            base.Awake();

            sound = GetComponent<FMODUnity.StudioEventEmitter>();

            _damageOnTouch = GetComponentInChildren<DamageOnTouch>();
            _pathedProjectile = GetComponent<PathedProjectile>();
            _boxCollider = GetComponent<BoxCollider2D>();
            _LandingVFXFeedback?.Initialization(this.gameObject);
            if (sound != null)
            {   
                sound.Play();
                // The Airborne parameter stays at 1 while falling and is set to 0 on the first
                // landing in Update.
                sound.SetParameter("Airborne", 1f);
            }
            // GetChild(0) throws if the block has no children, so at least one child is required.
            // The first child's renderer is taken as the bottom segment.
            if(this.transform.GetChild(0).GetComponent<SpriteRenderer>() != null)
            {
                IceBlockBtm = this.transform.GetChild(0).GetComponent<SpriteRenderer>();
            }
        }

        protected override void Update()
        {
            CheckIfGrounded();

            // Turn off Ice Column Bottom fucntions when grounded
            if (_damageOnTouch != null)
            {
                // Grounded is re-evaluated every frame, so damage and movement switch back on if
                // the ground disappears.
                if (Grounded)
                {
                    _damageOnTouch.enabled = false;
                }
                else
                {
                    _damageOnTouch.enabled = true;
                }              
            }

            if (_pathedProjectile != null)
            {
                if (Grounded)
                {
                    _pathedProjectile.enabled = false;
                }
                else
                {
                    _pathedProjectile.enabled = true;
                }
            }

            // Modify Ice Block to allow walking on
            if (Grounded && b_LandingVfx == false)
            {               
                b_LandingVfx = true;

                if (IceBlockBtm != null)
                {
                    IceBlockBtm.sortingLayerName = "Terrain";
                    IceBlockBtm.sortingOrder = -10;
                }
                _LandingVFXFeedback?.PlayFeedbacks(this.transform.position, this.transform.localScale, 1f);  

                if (sound != null)
                {
                    sound.SetParameter("Airborne", 0f);
                }
            }
        }

        protected void CheckIfGrounded()
        {
            // Both rays start at the bottom corners, raised by GroundedRaycastOffset. For example,
            // bounds min (2,0), max (4,1) and offset 0.1 give origins (2,0.1) and (4,0.1).
            _leftColliderBounds = _boxCollider.bounds.min;
            _rightColliderBounds = _boxCollider.bounds.max;
            _rightColliderBounds.y = _leftColliderBounds.y;
            _leftColliderBounds.y += GroundedRaycastOffset;
            _rightColliderBounds.y += GroundedRaycastOffset;
            RaycastHit2D leftHit = MMDebug.RayCast(_leftColliderBounds, Vector2.down, GroundedRaycastLength, GroundedLayerMask, Color.green, true);
            RaycastHit2D rightHit = MMDebug.RayCast(_rightColliderBounds, Vector2.down, GroundedRaycastLength, GroundedLayerMask, Color.green, true);

            Grounded = (leftHit || rightHit);

            if (!Grounded)
            {
                _centerColliderBounds = this.transform.position;
                _centerColliderBounds.y = _boxCollider.bounds.min.y + GroundedRaycastOffset;

                // This ray tests only this object's own layer, which GroundedLayerMask may
                // exclude. RaycastAll also returns this block's own collider, which the loop
                // skips.
                RaycastHit2D[] centerHits = Physics2D.RaycastAll(_centerColliderBounds, Vector2.down, GroundedRaycastLength, 1 << this.gameObject.layer);
                foreach (RaycastHit2D h in centerHits)
                {
                    if (h && h.collider.gameObject != this.gameObject)
                    {
                        Grounded = true;
                    }
                }
            }
        }

        public void CrackImage()
        {
            // Requires a SpriteRenderer on this same GameObject.
            GetComponent<SpriteRenderer>().sprite = iceBlock_CrackSprite;
        }
    }
}
