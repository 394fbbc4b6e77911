/*
 * Builds small icons by passing color and path-geometry strings from each icon method to one
 * shared helper, which adds them, in the order given, to a fresh image.
 */
using Optimization;
using RosterViewerLib.SimpleFramework;

namespace RosterViewerLib
{
    /// <summary>
    /// The 16 x 16 icons of the menus, the toolbar and the dialogs' close buttons, drawn from
    /// path geometry. Each call makes a new image, so the graphics interface must be set first.
    /// </summary>
    internal class IconProvider
    {
        /// <summary>
        /// Arguments must come as color, geometry pairs: the loop steps i by two, reading the color
        /// at i and its geometry at i + 1, so an odd count would read past the array's end.
        /// </summary>
        private static TableImage Icon(params string[] colorsAndGeometries)
        {
            TableImage image = new TableImage(new SSize(16, 16));
            for (int i = 0; i < colorsAndGeometries.Length; i += 2)
            {
                image.AddElement(colorsAndGeometries[i], colorsAndGeometries[i + 1]);
            }
            return image;
        }

        internal TableImage OpenFileIcon() => Icon("#FFDCB35C", "F1M1,3L6,3 7,5 15,5 15,14 1,14z");

        internal TableImage SolveIcon() => Icon("#FF388A34", "F1M4,2L13,8 4,14z");

        internal TableImage OptionsIcon() => Icon("#FF505050", "F1M7,1L9,1 9,3 11,4 13,2 14,3 12,5 13,7 15,7 15,9 13,9 12,11 14,13 13,14 11,12 9,13 9,15 7,15 7,13 5,12 3,14 2,13 4,11 3,9 1,9 1,7 3,7 4,5 2,3 3,2 5,4 7,3z M8,6A2,2 0 1 0 8,10A2,2 0 1 0 8,6z");

        internal TableImage CloseIcon() => Icon("#FF505050", "F1M3,4L4,3 8,7 12,3 13,4 9,8 13,12 12,13 8,9 4,13 3,12 7,8z");

        internal TableImage ReloadIcon() => Icon("#FF1E6FB5", "F1M8,3A5,5 0 1 0 13,8L11,8A3,3 0 1 1 8,5L8,7 11,4 8,1z");

        internal TableImage CutIcon() => Icon("#FF505050", "F1M4,10A2,2 0 1 0 4,14A2,2 0 1 0 4,10z M12,10A2,2 0 1 0 12,14A2,2 0 1 0 12,10z M5,10L11,1 12,2 7,11z M11,10L5,1 4,2 9,11z");

        internal TableImage CopyIcon() => Icon("#FF505050", "F1M2,1L10,1 10,3 4,3 4,11 2,11z M6,5L14,5 14,15 6,15z");

        /// <summary>
        /// This is the only two-pair icon, so its image gets two elements: the outer shape spanning
        /// 3..13 by 1..15 first, then the inner 5..11 by 6..13 rectangle, which lies within it.
        /// </summary>
        internal TableImage PasteIcon() => Icon("#FF8C6A3C", "F1M3,3L6,3 6,1 10,1 10,3 13,3 13,15 3,15z", "#FFFFFFFF", "F1M5,6L11,6 11,13 5,13z");
    }
}
