namespace SyviNo {

using UnityEngine;

/// <summary>
/// A single line of dialogue, as read from the dialogue xml file
/// </summary>
[System.Serializable]
public class DialogueInfo
{
    public Color Color;
    public string Text;
    public DialogueType Type;
    public string PortraitId;
    public float ReadTime;

    public DialogueInfo()
    {
        Color = Color.white;
        Text = "";
        Type = DialogueType.Null;
        PortraitId = "";
        ReadTime = 0.02f;
    }

    /// <summary>
    /// A dialogue is valid if it has some text
    /// </summary>
    /// <returns></returns>
    public bool IsValid()
    {
        // Only Text decides validity, so a line with a portrait or colour but no text is still
        // rejected.
        return !string.IsNullOrEmpty(Text);
    }
}
}
