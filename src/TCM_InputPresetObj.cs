/*
 * Defines a ScriptableObject asset, created from the editor's asset menu, that holds one
 * TCM_InputDatabase.
 */
namespace SyviNo
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "Input Preset", menuName = "SyviNo/Input Preset", order = 1)]
    public class TCM_InputPresetObj : ScriptableObject
    {
        public TCM_InputDatabase Inputs = null;
    }
}
