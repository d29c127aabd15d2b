using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;
using MoreMountains.InventoryEngine;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using System.Collections;
using System.Security;


/// <summary>
/// This script allows you to move a player to a transform 
/// </summary>
namespace SyviNo
{
    /// <summary>
    /// Slides the player who entered this trigger horizontally to PointOfInterest's x over
    /// InterpPlayerDuration seconds, when the ButtonActivated on this same GameObject fires.
    /// </summary>
    public class MovePlayerToPOI : MonoBehaviour
    {

        public Transform PointOfInterest;

        public float InterpPlayerDuration;

        public bool FaceRight = true;

        protected Character _character;
        protected ButtonActivated _buttonActivated;
        protected Coroutine _MoveToPoiRoutine;

        private void Start()
        {
            _buttonActivated = GetComponent<ButtonActivated>();
            // Start needs a ButtonActivated on this GameObject; without one, GetComponent returns
            // null and no activation is ever heard.
            _buttonActivated.OnActivation.AddListener(MovetoPoi);
        }

        /// <summary>
        /// The move routine reads _character, so a TCM_Player must have entered this trigger before
        /// activation.
        /// </summary>
        protected void OnTriggerEnter2D(Collider2D collider)
        {
            if (collider.GetComponent<TCM_Player>() != null)
            {
                _character = collider.GetComponent<Character>();
            }
        }

        protected virtual void MovetoPoi()
        {
            // _MoveToPoiRoutine is never set back to null, so the move runs at most once per
            // component.
            if (_MoveToPoiRoutine == null)
            {
                _MoveToPoiRoutine = StartCoroutine(MovetoPointOfInterest());
            }
        }

        protected virtual IEnumerator MovetoPointOfInterest()
        {
            //First, let us stop our character
            TCM_Player player = _character.GetComponent<TCM_Player>();

            player.Move(Vector2.zero, true);
            player.Move(Vector2.zero,true);

            //Let's calculate the destination
            var POI_x = PointOfInterest.position.x;
            // Only x comes from the point; y and z stay the player's own.
            Vector3 destination = new Vector3(POI_x, player.transform.position.y, player.transform.position.z);


            Vector3 initialPos = player.transform.position;
            float timer = 0f;

            player.PlayAnimation(true, "StoryRun");
            // If InterpPlayerDuration is zero or less, the loop is skipped and the player snaps
            // straight to the destination.
            while (timer < InterpPlayerDuration)
            {
                //Lerp the player from current position to destination on the specified interp time
                player.transform.position = Vector3.Lerp(initialPos, destination, timer / InterpPlayerDuration);
                timer += Time.deltaTime;

                //Let us keep the player run in spot

                player.Move(Vector2.zero, true);

                //Make sure the player character cannot excute the player input
                player.DisableInput();
                yield return new WaitForEndOfFrame();
            }

            // The last lerp factor stays below 1, so snap to the exact destination.
            player.transform.position = destination;

            player.PlayAnimation(false, "StoryRun");

            if (FaceRight)
            {
                player.FaceDirection(1);
            }
            else
            {
                player.FaceDirection(-1);
            }


        }

    }
}
