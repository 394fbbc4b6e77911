/*
 * Bridges WPF window input to the framework's input abstraction. The constructor attaches one
 * handler per WPF event on the main window. Each handler builds a fresh framework event-args
 * object from the WPF one and re-raises it on this object, with this object as sender. Keys go
 * through a static lookup table, and mouse buttons and points go through WpfConverter. Drops are
 * wrapped rather than copied, so file data is read from the live WPF drag arguments on demand. The
 * canvas element given at construction is the reference frame for every position this class or its
 * drop wrapper reports.
 */
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using SKey = RosterViewerLib.SimpleFramework.Input.SKey;

namespace SimpleFrameworkWpfInterface
{
    public class WpfInputInterface : IInputInterface
    {
        public event EventHandler<SimpleMouseButtonEventArgs>? MouseDown;
        public event EventHandler<SimpleMouseButtonEventArgs>? MouseUp;
        public event EventHandler<SimpleMouseEventArgs>? MouseMove;
        public event EventHandler<SimpleMouseWheelEventArgs>? MouseWheel;
        public event EventHandler<SimpleMouseEventArgs>? MouseLeave;

        public event EventHandler<SimpleKeyEventArgs>? KeyDown;
        public event EventHandler<SimpleKeyEventArgs>? KeyUp;

        public event EventHandler<SimpleTextCompositionEventArgs>? TextInput;

        public event EventHandler<SimpleDragEventArgs>? Drop;

        /// <summary>
        /// Element whose top-left corner is the origin for positions returned by GetMousePosition
        /// and by the drop wrapper.
        /// </summary>
        private readonly IInputElement Canvas;

        public WpfInputInterface(Window mainWindow, IInputElement canvas)
        {
            Canvas = canvas;

            // The invocation is null-conditional, so the args conversion on the right runs only
            // when something is subscribed. Handlers receive this object as sender, not the
            // window, and nothing is written back to the WPF args.
            mainWindow.MouseDown += (o, e) => MouseDown?.Invoke(this, CreateSimpleMouseButtonEventArgs(e));
            mainWindow.MouseUp += (o, e) => MouseUp?.Invoke(this, CreateSimpleMouseButtonEventArgs(e));
            mainWindow.MouseMove += (o, e) => MouseMove?.Invoke(this, CreateSimpleMouseEventArgs(e));
            mainWindow.MouseWheel += (o, e) => MouseWheel?.Invoke(this, CreateSimpleMouseWheelEventArgs(e));
            mainWindow.MouseLeave += (o, e) => MouseLeave?.Invoke(this, CreateSimpleMouseEventArgs(e));

            // Convert throws ArgumentException for a key missing from KeyMapping, and that
            // exception leaves this WPF handler. Only e.Key is read, not SystemKey, so Alt chords
            // arrive as SKey.System.
            mainWindow.KeyDown += (o, e) => KeyDown?.Invoke(this, CreateSimpleKeyEventArgs(e));
            mainWindow.KeyUp += (o, e) => KeyUp?.Invoke(this, CreateSimpleKeyEventArgs(e));

            // TextInput carries composed characters separately from KeyDown, so one keystroke can
            // raise both.
            mainWindow.TextInput += (o, e) => TextInput?.Invoke(this, CreateSimpleTextCompositionEventArgs(e));

            // The WPF drag arguments are handed to the wrapper by reference; later reads of files
            // or the drop point go back to this same e.
            mainWindow.Drop += (o, e) => Drop?.Invoke(this, CreateSimpleDragEventArgs(e));
        }

        /// <summary>
        /// Returns a wrapper instead of a copy, so nothing about the drop is read until a consumer
        /// asks.
        /// </summary>
        private SimpleDragEventArgs CreateSimpleDragEventArgs(DragEventArgs e)
        {
            return new WpfSimpleDragEventArgsWrapper(e, Canvas);
        }

        /// <summary>
        /// No position is captured here. Consumers call GetMousePosition, which reads the pointer
        /// at the time of that call rather than at the event.
        /// </summary>
        private SimpleMouseEventArgs CreateSimpleMouseEventArgs(MouseEventArgs e)
        {
            var args = new SimpleMouseEventArgs();
            CopyMouseEventArgs(args, e);
            return args;
        }

        /// <summary>
        /// Fills the shared button states first, then ChangedButton, the button whose press or
        /// release raised the event.
        /// </summary>
        private SimpleMouseButtonEventArgs CreateSimpleMouseButtonEventArgs(MouseButtonEventArgs e)
        {
            var args = new SimpleMouseButtonEventArgs();
            CopyMouseEventArgs(args, e);
            CopyMouseButtonEventArgs(args, e);
            return args;
        }

        private SimpleMouseWheelEventArgs CreateSimpleMouseWheelEventArgs(MouseWheelEventArgs e)
        {
            var args = new SimpleMouseWheelEventArgs();
            CopyMouseEventArgs(args, e);
            CopyMouseWheelEventArgs(args, e);
            return args;
        }

        /// <summary>
        /// Only the left and right button states are copied; middle and extended buttons are not
        /// carried into the framework args.
        /// </summary>
        void CopyMouseEventArgs(SimpleMouseEventArgs args, MouseEventArgs e)
        {
            args.RightButton = WpfConverter.Convert(e.RightButton);
            args.LeftButton = WpfConverter.Convert(e.LeftButton);
        }

        void CopyMouseButtonEventArgs(SimpleMouseButtonEventArgs args, MouseButtonEventArgs e)
        {
            args.ChangedButton = WpfConverter.Convert(e.ChangedButton);
        }

        void CopyMouseWheelEventArgs(SimpleMouseWheelEventArgs args, MouseWheelEventArgs e)
        {
            // Passed through unscaled: WPF reports multiples of 120 per standard wheel notch,
            // positive when rotated away from the user and negative toward the user.
            args.Delta = e.Delta;
        }

        SimpleKeyEventArgs CreateSimpleKeyEventArgs(KeyEventArgs e)
        {
            var args = new SimpleKeyEventArgs();
            CopyKeyEventArgs(args, e);
            return args;
        }

        /// <summary>
        /// IsDown and IsUp reflect the key state when the event fired, IsRepeat is true for
        /// auto-repeated KeyDown events while the key is held, and IsToggled reports toggle keys
        /// such as Caps Lock.
        /// </summary>
        void CopyKeyEventArgs(SimpleKeyEventArgs args, KeyEventArgs e)
        {
            args.Key = Convert(e.Key);
            args.IsRepeat = e.IsRepeat;
            args.IsDown = e.IsDown;
            args.IsUp = e.IsUp;
            args.IsToggled = e.IsToggled;
        }

        SimpleTextCompositionEventArgs CreateSimpleTextCompositionEventArgs(TextCompositionEventArgs e)
        {
            return new SimpleTextCompositionEventArgs
            {
                Text = e.Text,
                ControlText = e.ControlText,
                SystemText = e.SystemText
            };
        }



        /// <summary>
        /// Lookup is by numeric enum value, so a WPF alias resolves to the entry listed under its
        /// other name: Key.Return has the same value as Key.Enter and maps to SKey.Enter. Listing
        /// two aliases of one value would add a duplicate key and throw while the type initializes.
        /// Some entries pair differently named members, such as KanaMode with Kana and PrintScreen
        /// with Snapshot.
        /// </summary>
        static Dictionary<Key, SKey> KeyMapping = new Dictionary<Key, SKey>()
        {
            { Key.None, SKey.None },
            { Key.Cancel, SKey.Cancel },
            { Key.Back, SKey.Back },
            { Key.Tab, SKey.Tab },
            { Key.LineFeed, SKey.LineFeed },
            { Key.Clear, SKey.Clear },
            { Key.Enter, SKey.Enter },
            { Key.Pause, SKey.Pause },
            { Key.Capital, SKey.Capital },
            { Key.KanaMode, SKey.Kana },
            { Key.JunjaMode, SKey.JunjaMode },
            { Key.FinalMode, SKey.FinalMode },
            { Key.HanjaMode, SKey.HanjaMode },
            { Key.Escape, SKey.Escape },
            { Key.ImeConvert, SKey.ImeConvert },
            { Key.ImeNonConvert, SKey.ImeNonConvert },
            { Key.ImeAccept, SKey.ImeAccept },
            { Key.ImeModeChange, SKey.ImeModeChange },
            { Key.Space, SKey.Space },
            { Key.PageUp, SKey.PageUp },
            { Key.PageDown, SKey.PageDown },
            { Key.End, SKey.End },
            { Key.Home, SKey.Home },
            { Key.Left, SKey.Left },
            { Key.Up, SKey.Up },
            { Key.Right, SKey.Right },
            { Key.Down, SKey.Down },
            { Key.Select, SKey.Select },
            { Key.Print, SKey.Print },
            { Key.Execute, SKey.Execute },
            { Key.PrintScreen, SKey.Snapshot },
            { Key.Insert, SKey.Insert },
            { Key.Delete, SKey.Delete },
            { Key.Help, SKey.Help },
            { Key.D0, SKey.D0 },
            { Key.D1, SKey.D1 },
            { Key.D2, SKey.D2 },
            { Key.D3, SKey.D3 },
            { Key.D4, SKey.D4 },
            { Key.D5, SKey.D5 },
            { Key.D6, SKey.D6 },
            { Key.D7, SKey.D7 },
            { Key.D8, SKey.D8 },
            { Key.D9, SKey.D9 },
            { Key.A, SKey.A },
            { Key.B, SKey.B },
            { Key.C, SKey.C },
            { Key.D, SKey.D },
            { Key.E, SKey.E },
            { Key.F, SKey.F },
            { Key.G, SKey.G },
            { Key.H, SKey.H },
            { Key.I, SKey.I },
            { Key.J, SKey.J },
            { Key.K, SKey.K },
            { Key.L, SKey.L },
            { Key.M, SKey.M },
            { Key.N, SKey.N },
            { Key.O, SKey.O },
            { Key.P, SKey.P },
            { Key.Q, SKey.Q },
            { Key.R, SKey.R },
            { Key.S, SKey.S },
            { Key.T, SKey.T },
            { Key.U, SKey.U },
            { Key.V, SKey.V },
            { Key.W, SKey.W },
            { Key.X, SKey.X },
            { Key.Y, SKey.Y },
            { Key.Z, SKey.Z },
            { Key.LWin, SKey.LWin },
            { Key.RWin, SKey.RWin },
            { Key.Apps, SKey.Apps },
            { Key.Sleep, SKey.Sleep },
            { Key.NumPad0, SKey.NumPad0 },
            { Key.NumPad1, SKey.NumPad1 },
            { Key.NumPad2, SKey.NumPad2 },
            { Key.NumPad3, SKey.NumPad3 },
            { Key.NumPad4, SKey.NumPad4 },
            { Key.NumPad5, SKey.NumPad5 },
            { Key.NumPad6, SKey.NumPad6 },
            { Key.NumPad7, SKey.NumPad7 },
            { Key.NumPad8, SKey.NumPad8 },
            { Key.NumPad9, SKey.NumPad9 },
            { Key.Multiply, SKey.Multiply },
            { Key.Add, SKey.Add },
            { Key.Separator, SKey.Separator },
            { Key.Subtract, SKey.Subtract },
            { Key.Decimal, SKey.Decimal },
            { Key.Divide, SKey.Divide },
            { Key.F1, SKey.F1 },
            { Key.F2, SKey.F2 },
            { Key.F3, SKey.F3 },
            { Key.F4, SKey.F4 },
            { Key.F5, SKey.F5 },
            { Key.F6, SKey.F6 },
            { Key.F7, SKey.F7 },
            { Key.F8, SKey.F8 },
            { Key.F9, SKey.F9 },
            { Key.F10, SKey.F10 },
            { Key.F11, SKey.F11 },
            { Key.F12, SKey.F12 },
            { Key.F13, SKey.F13 },
            { Key.F14, SKey.F14 },
            { Key.F15, SKey.F15 },
            { Key.F16, SKey.F16 },
            { Key.F17, SKey.F17 },
            { Key.F18, SKey.F18 },
            { Key.F19, SKey.F19 },
            { Key.F20, SKey.F20 },
            { Key.F21, SKey.F21 },
            { Key.F22, SKey.F22 },
            { Key.F23, SKey.F23 },
            { Key.F24, SKey.F24 },
            { Key.NumLock, SKey.NumLock },
            { Key.Scroll, SKey.Scroll },
            { Key.LeftShift, SKey.LeftShift },
            { Key.RightShift, SKey.RightShift },
            { Key.LeftCtrl, SKey.LeftCtrl },
            { Key.RightCtrl, SKey.RightCtrl },
            { Key.LeftAlt, SKey.LeftAlt },
            { Key.RightAlt, SKey.RightAlt },
            { Key.BrowserBack, SKey.BrowserBack },
            { Key.BrowserForward, SKey.BrowserForward },
            { Key.BrowserRefresh, SKey.BrowserRefresh },
            { Key.BrowserStop, SKey.BrowserStop },
            { Key.BrowserSearch, SKey.BrowserSearch },
            { Key.BrowserFavorites, SKey.BrowserFavorites },
            { Key.BrowserHome, SKey.BrowserHome },
            { Key.VolumeMute, SKey.VolumeMute },
            { Key.VolumeDown, SKey.VolumeDown },
            { Key.VolumeUp, SKey.VolumeUp },
            { Key.MediaNextTrack, SKey.MediaNextTrack },
            { Key.MediaPreviousTrack, SKey.MediaPreviousTrack },
            { Key.MediaStop, SKey.MediaStop },
            { Key.MediaPlayPause, SKey.MediaPlayPause },
            { Key.LaunchMail, SKey.LaunchMail },
            { Key.SelectMedia, SKey.SelectMedia },
            { Key.LaunchApplication1, SKey.LaunchApplication1 },
            { Key.LaunchApplication2, SKey.LaunchApplication2 },
            { Key.OemSemicolon, SKey.OemSemicolon },
            { Key.OemPlus, SKey.OemPlus },
            { Key.OemComma, SKey.OemComma },
            { Key.OemMinus, SKey.OemMinus },
            { Key.OemPeriod, SKey.OemPeriod },
            { Key.OemQuestion, SKey.OemQuestion },
            { Key.OemTilde, SKey.OemTilde },
            { Key.AbntC1, SKey.AbntC1 },
            { Key.AbntC2, SKey.AbntC2 },
            { Key.OemOpenBrackets, SKey.OemOpenBrackets },
            { Key.OemPipe, SKey.OemPipe },
            { Key.OemCloseBrackets, SKey.OemCloseBrackets },
            { Key.OemQuotes, SKey.OemQuotes },
            { Key.Oem8, SKey.Oem8 },
            { Key.OemBackslash, SKey.OemBackslash },
            { Key.ImeProcessed, SKey.ImeProcessed },
            { Key.System, SKey.System },
            { Key.OemAttn, SKey.OemAttn },
            { Key.OemFinish, SKey.OemFinish },
            { Key.OemCopy, SKey.OemCopy },
            { Key.OemAuto, SKey.OemAuto },
            { Key.OemEnlw, SKey.OemEnlw },
            { Key.OemBackTab, SKey.OemBackTab },
            { Key.Attn, SKey.Attn },
            { Key.CrSel, SKey.CrSel },
            { Key.ExSel, SKey.ExSel },
            { Key.EraseEof, SKey.EraseEof },
            { Key.Play, SKey.Play },
            { Key.Zoom, SKey.Zoom },
            { Key.NoName, SKey.NoName },
            { Key.Pa1, SKey.Pa1 },
            { Key.OemClear, SKey.OemClear },
            { Key.DeadCharProcessed, SKey.DeadCharProcessed },
        };

        /// <summary>
        /// Throws ArgumentException for any key missing from KeyMapping instead of falling back to
        /// SKey.None; the message names the key as Key.&lt;name&gt;.
        /// </summary>
        internal static SKey Convert(Key key)
        {
            if (KeyMapping.TryGetValue(key, out var sKey))
                return sKey;
            throw new ArgumentException("Unmapped Key: Key." + key.ToString());
        }

        /// <summary>
        /// Prints C# source for a KeyMapping initializer to the console, pairing each Key name with
        /// the SKey member of the same name.
        /// </summary>
        static void GenerateMapping()
        {
            Console.WriteLine("        static Dictionary<Key, SKey> KeyMapping = new Dictionary<Key, SKey>()");
            Console.WriteLine("        {");
            var keyStrings = new Dictionary<Key, string>();
            var unknowns = 0;
            // Enum.GetValues returns one element per declared name, so aliased names repeat a
            // value. The ContainsKey check keeps only the first occurrence, and ToString yields a
            // single name for that value.
            var keys = Enum.GetValues(typeof(Key)).Cast<Key>();
            foreach (var key in keys)
            {
                if (keyStrings.ContainsKey(key))
                    continue;
                var sKeyString = key.ToString();
                keyStrings.Add(key, sKeyString);
                Console.WriteLine("            { Key." + sKeyString + ",\tSKey." + sKeyString + " },");
            }
            Console.WriteLine("        };");
            Console.WriteLine(" Unknowns=   " + unknowns.ToString());
            Console.WriteLine("-----------------------------------------------------------");
        }

        /// <summary>
        /// Polls the current device state from Mouse rather than a stored event value, so it can be
        /// read outside any event handler.
        /// </summary>
        public SimpleMouseButtonState MouseLeftButtonState => WpfConverter.Convert(Mouse.LeftButton);

        /// <summary>
        /// Coordinates are in device-independent units relative to Canvas. A pointer left of or
        /// above the canvas gives negative values, and one past its right or bottom edge gives
        /// values beyond its size.
        /// </summary>
        public SPoint GetMousePosition()
        {
            Point pos = Mouse.GetPosition(Canvas);
            return new SPoint(pos.X, pos.Y);
        }
    }


    class WpfSimpleDragEventArgsWrapper : SimpleDragEventArgs
    {
        DragEventArgs Args { get; }

        IInputElement Canvas;

        public WpfSimpleDragEventArgsWrapper(DragEventArgs args, IInputElement canvas)
        {
            Args = args;
            Canvas = canvas;
        }

        /// <summary>
        /// True when the drag data offers the file-drop format that GetFiles reads.
        /// </summary>
        public override bool GetFileDataPresent()
        {
            return Args.Data.GetDataPresent(DataFormats.FileDrop);
        }

        /// <summary>
        /// Precondition: GetFileDataPresent must be true, since the array from GetData is indexed
        /// directly. Passing false for autoConvert asks only for data stored in the file-drop
        /// format itself. Each path becomes a DiskFile in drop order; for example, two dropped
        /// files yield a two-element array.
        /// </summary>
        public override IFile[] GetFiles()
        {
            var files = (string[])Args.Data.GetData(DataFormats.FileDrop, false);
            var output = new DiskFile[files.Length];
            for (var index = 0; index < files.Length; index++)
                output[index] = new DiskFile(files[index]);
            return output;
        }

        /// <summary>
        /// Uses the drop point recorded in the drag arguments relative to Canvas, not the live
        /// pointer, and converts it through WpfConverter.
        /// </summary>
        public override SPoint GetMousePosition()
        {
            var pos = Args.GetPosition(Canvas);
            return WpfConverter.Convert(pos);
        }

    }
}
