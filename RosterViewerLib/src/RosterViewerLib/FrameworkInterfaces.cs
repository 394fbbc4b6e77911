/*
 * Exposes the graphics, window and input interfaces as static properties that read and write each
 * framework type's shared Current slot, so a value set here is what code such as TableImage then
 * gets from GraphicsInterface.Current.
 */
using RosterViewerLib.SimpleFramework.Media;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Input;

namespace RosterViewerLib {
    /// <summary>
    /// A helper class to provide access to the current framework interfaces.
    /// </summary>
    public class FrameworkInterfaces {

        /// <summary>
        /// Setting this replaces the graphics interface for all later parsing and drawing done
        /// through Current.
        /// </summary>
        public static IGraphicsInterface GraphicsInterface {
            get {
                return RosterViewerLib.SimpleFramework.Media.GraphicsInterface.Current;
            }
            set {
                SimpleFramework.Media.GraphicsInterface.Current = value;
            }
        }

        public static IWindowInterface WindowInterface {
            get {
                return RosterViewerLib.SimpleFramework.WindowInterface.Current;
            }
            set {
                RosterViewerLib.SimpleFramework.WindowInterface.Current = value;
            }
        }

        public static RosterViewerLib.SimpleFramework.Input.IInputInterface InputInterface {
            get {
                return RosterViewerLib.SimpleFramework.Input.InputInterface.Current;
            }
            set {
                RosterViewerLib.SimpleFramework.Input.InputInterface.Current = value;
            }
        }
    }
}
