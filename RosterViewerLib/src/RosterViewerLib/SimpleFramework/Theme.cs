namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// The theme every control reads its brushes, pens and fonts from. Set it after the graphics
    /// interface and before any control is made.
    /// </summary>
    public static class Theme
    {
        public static DefaultTheme Current { get; set; }
    }
}
