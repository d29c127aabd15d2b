namespace SyviNo {

/// <summary>
/// The kind of a dialogue line, as read from the dialogue xml file
/// </summary>
public enum DialogueType
{
    /// <summary>
    /// Thought is value 0, the default of any unset DialogueType.
    /// </summary>
    Thought,
    Dialogue,
    Wait,
    Null
}
}
