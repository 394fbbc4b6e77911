using System;
using System.Runtime.CompilerServices;

namespace RosterViewerLib.SimpleFramework.Controls
{
    /// <summary>
    /// Simple Tab item, including header, typically placed within <see cref="SimpleTabControl"/> element.
    /// Unlike the WPF TabItem, this class combines both the header AND the content.
    /// </summary>
    internal class SimpleTabItem : SimplePanel
    {
        /// <summary>
        /// Defaults to empty so label text creation always gets a non-null string.
        /// </summary>
        public string Header { get; set; } = "";
        /// <summary>
        /// Set by SimpleTabControl on each draw. It is only meaningful after the owning control has
        /// drawn this tab.
        /// </summary>
        internal SRect HeaderRect;
        internal int HeaderRow;

        internal event EventHandler<SimpleSelectionChangedEventArgs> Selected;

        internal virtual void OnSelected(SimpleSelectionChangedEventArgs e)
        {
            Selected?.Invoke(this, e);
        }
    }
}
