namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// What happens to text wider than its room: cut off, or cut and ended with an ellipsis.
    /// </summary>
    public enum SimpleTextTrimming
    {
        None,
        CharacterEllipsis,
    }
}
