/*
 * The two border looks a control can use: raised 3D or single.
 */
using System;

namespace RosterViewerLib.SimpleFramework.Controls
{
    public enum BorderStyle
    {
        Raised3D,
        Single
    }
}
