/*
 * Defines the abstractions the simple framework runs on: a window element with a size, static
 * holders for the current window and input interfaces, a timer that ticks and re-renders, and the
 * event argument types for mouse, key, text, drag and focus input. Assigning the input interface
 * also hooks its events into the current input manager, so that manager must exist first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Optimization;
using RosterViewerLib.SimpleFramework.Media;

#region RosterViewerLib\SimpleFramework\WindowFrameworkElement.cs
namespace RosterViewerLib.SimpleFramework {
    public abstract class WindowFrameworkElement : SimpleFrameworkElement {
        public abstract SSize WindowSize { get; set; }
    }
}
#endregion
#region RosterViewerLib\SimpleFramework\WindowInterface.cs
namespace RosterViewerLib.SimpleFramework {
    public class WindowInterface {
        public static IWindowInterface Current;
    }
}
#endregion
#region RosterViewerLib\SimpleFramework\Threading\SimpleThread.cs
namespace RosterViewerLib.SimpleFramework.Threading {
    /// <summary>
    /// Start loops until stopped. Each pass waits Interval, then raises Tick and renders through
    /// SimpleGraphicsManager.Current.
    /// </summary>
    class SimpleDispatcherTimer {
        public event EventHandler Tick;
        internal async Task Start() {
            this.stopped = false;
            // The generation is captured so a loop from an earlier Start ends even after a new
            // Start. For example, Start (generation 0), Stop (now 1), Start again: the first loop
            // wakes, sees 0 != 1 and exits, while only the second keeps ticking.
            int generation = this.generation;
            do {
                await Task.Delay(this.Interval);
                if (stopped || generation != this.generation) {
                    break;
                }
                Tick?.Invoke(this, EventArgs.Empty);
                SimpleGraphicsManager.Current.Render();
            } while (!this.stopped);
            // One more render runs after the loop exits, so the screen also updates once the timer
            // has stopped.
            SimpleGraphicsManager.Current.Render();
        }
        internal void Stop() {
            this.stopped = true;
            // Stop bumps the generation so the check after the delay ends loops already waiting.
            this.generation++;
        }
        bool stopped = true;
        int generation;
        /// <summary>
        /// Defaults to one second between ticks.
        /// </summary>
        public TimeSpan Interval { get; set; } = new TimeSpan(0, 0, 1);
    }
}
#endregion
#region RosterViewerLib\SimpleFramework\Input\InputInterface.cs
namespace RosterViewerLib.SimpleFramework.Input {
    public class InputInterface {
        private static IInputInterface current;
        public static IInputInterface Current {
            get {
                return current;
            }
            set {
                current = value;
                // Every assignment, including a repeated one, passes the new interface to
                // SimpleInputManager.Current to attach its events.
                SimpleInputManager.Current.AttachInterfaceEvents(value);
            }
        }
    }
}
#endregion
#region RosterViewerLib\SimpleFramework\Input\SimpleInput.cs
namespace RosterViewerLib.SimpleFramework.Input {
    public class SimpleMouseWheelEventArgs : SimpleMouseEventArgs {
        public int Delta;
    }
    public class SimpleMouseButtonEventArgs : SimpleMouseEventArgs {
        public SMouseButton ChangedButton;
    }
    public abstract class SimpleDragEventArgs : SimpleRoutedEventArgs {
        public abstract bool GetFileDataPresent();
        public abstract IFile[] GetFiles();
        public abstract SPoint GetMousePosition();
    }
    public class SimpleMouseEventArgs : SimpleRoutedEventArgs {
        public SimpleMouseButtonState LeftButton;
        public SimpleMouseButtonState RightButton;
        /// <summary>
        /// The position comes from the sender element at call time rather than from data stored in
        /// these args.
        /// </summary>
        internal SPoint GetPosition(SimpleFrameworkElement sender) {
            return sender.GetRelativeMousePosition();
        }
    }
    public class SimpleKeyEventArgs : SimpleRoutedEventArgs {
        public SKey Key { get; set; }
        public bool IsRepeat { get; set; }
        public bool IsDown { get; set; }
        public bool IsUp { get; set; }
        public bool IsToggled { get; set; }
    }
    public class SimpleTextCompositionEventArgs : SimpleRoutedEventArgs {
        public string Text { get; set; }
        public string ControlText { get; set; }
        public string SystemText { get; set; }
    }
    public class SimpleKeyboardFocusChangedEventArgs : SimpleRoutedEventArgs {
        public SimpleFrameworkElement NewFocus { get; internal set; }
        public SimpleFrameworkElement OldFocus { get; internal set; }
    }
    public class SimpleRoutedEventArgs : EventArgs {
        internal virtual bool Handled { get; set; }
    }
}
#endregion
