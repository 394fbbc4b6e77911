namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// Colour values the framework uses by name.
    /// </summary>
    public static class SColors
    {
        public static SColor Black => SKnownColor.Black;
        public static SColor White => SKnownColor.White;
        public static SColor Transparent => SKnownColor.Transparent;
    }
}
