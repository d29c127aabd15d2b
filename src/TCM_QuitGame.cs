/*
 * Closes the application through Application.Quit when ExitGame is called.
 */
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;

namespace SyviNo
{
    public class TCM_QuitGame : MonoBehaviour
    {
        public virtual void ExitGame()
        {       
            Application.Quit();
        }
    }
}
