/*
 * Adapts a WPF Window to the framework's window interface. It forwards the window's Closing and
 * Loaded events; exposes position, size, state, title and cursor; and offers clipboard access, URL
 * launching and file dialogs. The two file-dialog wrappers share an abstract base that forwards
 * each dialog setting to the Win32 dialog the subclass supplies and caches the chosen files until
 * the next ShowDialog. Clipboard reads go through a wrapper that tolerates a missing data object.
 */
using Microsoft.Win32;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Input;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Clipboard = System.Windows.Clipboard;

namespace SimpleFrameworkWpfInterface
{
    public class WpfWindowInterface : IWindowInterface
    {
        Window Window;

        public event System.ComponentModel.CancelEventHandler? Closing;
        public event EventHandler? Loaded;

        public WpfWindowInterface(Window window)
        {
            Window = window;

            // The original CancelEventArgs is handed on, so a handler that sets Cancel stops the
            // window from closing; Loaded, by contrast, sends EventArgs.Empty.
            window.Closing += (o, e) => Closing?.Invoke(this, e);
            window.Loaded += (o, e) => Loaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Write-only; the comparison skips reassigning a cursor equal to the current one.
        /// </summary>
        public SCursorType Cursor
        {
            set
            {
                var cursor = WpfConverter.Convert(value);
                if (Window.Cursor != cursor)
                    Window.Cursor = cursor;
            }
        }

        public double MinimumHorizontalDragDistance => SystemParameters.MinimumHorizontalDragDistance;
        public double MinimumVerticalDragDistance => SystemParameters.MinimumVerticalDragDistance;
        
        public double WindowTop 
        { 
            get => Window.Top;
            set => Window.Top = value;
        }
        public double WindowLeft 
        { 
            get => Window.Left;
            set => Window.Left = value;
        }

        /// <summary>
        /// Reads Width, not ActualWidth, so the value is what was last set and can be NaN for a
        /// window sized automatically.
        /// </summary>
        public double WindowWidth => Window.Width;

        public double WindowHeight => Window.Height;

        public void SetWindowSize(double width, double height)
        {
            Window.Width = width;
            Window.Height = height;
        }

        public SWindowState WindowState 
        {
            get => WpfConverter.Convert(Window.WindowState);
            set => Window.WindowState = WpfConverter.Convert(value);
        }

        public string Title
        {
            get => Window.Title;
            set => Window.Title = value;
        }


        /// <summary>
        /// Clipboard.GetDataObject can yield null; the wrapper's null-conditional reads turn that
        /// into null text and false presence.
        /// </summary>
        public ClipboardDataObject ClipboardGetDataObject()
        {
            var dataObject = Clipboard.GetDataObject();
            return new ClipboardDataObjectWrapper(dataObject);
        }

        /// <summary>
        /// When copy is true, the data stays on the clipboard after the application exits.
        /// </summary>
        public void ClipboardSetDataObject(object data, bool copy)
        {
            Clipboard.SetDataObject(data, copy);
        }


        public void Close()
        {
            Window.Close();
        }


        public IFileDialog CreateOpenFileDialog() => new Wind32OpenFileDialogWrapper();

        public IFileDialog CreateSaveFileDialog() => new Win32SaveFileDialogWrapper();


        /// <summary>
        /// UseShellExecute lets the operating system open the URL with its registered handler;
        /// without it, Process.Start would try to run the string as an executable.
        /// </summary>
        public void OpenUrl(string url)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url)
            {
                UseShellExecute = true
            });
        }
    }

    /// <summary>
    /// Multiselect here is only stored and does not reach the SaveFileDialog, so Files follows
    /// whatever FileNames the dialog returns.
    /// </summary>
    class Win32SaveFileDialogWrapper : Win32FileDialogWrapper, IFileDialog
    {
        readonly SaveFileDialog fileDialog;

        public Win32SaveFileDialogWrapper()
        {
            fileDialog = new Microsoft.Win32.SaveFileDialog();
        }

        internal override FileDialog Dialog { get => fileDialog; }

        public bool Multiselect { get; set; }
    }

    class Wind32OpenFileDialogWrapper : Win32FileDialogWrapper, IFileDialog
    {
        readonly OpenFileDialog fileDialog;

        public Wind32OpenFileDialogWrapper()
        {
            fileDialog = new Microsoft.Win32.OpenFileDialog();
        }

        internal override FileDialog Dialog { get => fileDialog; }

        public bool Multiselect { get => fileDialog.Multiselect; set => fileDialog.Multiselect = value; }
    }

    /// <summary>
    /// Subclasses must return the same dialog object on every Dialog read, because settings are
    /// written to it and results are read back from it; both subclasses return a readonly field.
    /// </summary>
    abstract class Win32FileDialogWrapper
    {
        internal abstract FileDialog Dialog { get; }

        /// <summary>
        /// Cache for Files; null means it has not been built since the last ShowDialog.
        /// </summary>
        IFile[] files = null;

        public string InitialDirectory 
        {
            get => Dialog.InitialDirectory;
            set => Dialog.InitialDirectory = value;
        }

        public string Filter 
        {
            get => Dialog.Filter;
            set => Dialog.Filter = value;
        }

        public int FilterIndex
        {
            get => Dialog.FilterIndex;
            set => Dialog.FilterIndex = value;
        }

        public string Title
        {
            get => Dialog.Title;
            set => Dialog.Title = value;
        }

        public string FileName 
        {
            get => Dialog.FileName;
            set => Dialog.FileName = value;
        }

        public bool AddExtension
        {
            get => Dialog.AddExtension;
            set => Dialog.AddExtension = value;
        }

        public bool RestoreDirectory
        {
            get => Dialog.RestoreDirectory;
            set => Dialog.RestoreDirectory = value;
        }

        /// <summary>
        /// Built on first read from Dialog.FileNames and reused afterwards. For example, two chosen
        /// paths give two DiskFile items, and later reads return that same array.
        /// </summary>
        public IFile[] Files
        {
            get
            {
                if (files == null)
                {
                    files = new IFile[Dialog.FileNames.Length];
                    for (int i = 0; i < files.Length; i++)
                        files[i] = new DiskFile(Dialog.FileNames[i]);
                }
                return files;
            }
        }

        /// <summary>
        /// Clears the cache first so Files reflects this run. There is no await, so the call blocks
        /// in the modal dialog and returns an already completed task; the result is true only when
        /// the user confirmed.
        /// </summary>
        public async Task<bool> ShowDialog()
        {
            files = null;
            return Dialog.ShowDialog().Value;
        }
    }


    class ClipboardDataObjectWrapper : ClipboardDataObject
    {
        readonly System.Windows.IDataObject dataObject;

        internal ClipboardDataObjectWrapper(System.Windows.IDataObject dataObject)
        {
            this.dataObject = dataObject;
        }

        /// <summary>
        /// Completes synchronously and returns null when no data object was available or the text
        /// entry is not a string.
        /// </summary>
        public override async Task<string?> GetTextDataAsync()
        {
            return dataObject?.GetData(System.Windows.DataFormats.Text) as string;
        }

        /// <summary>
        /// Returns false rather than throwing when the clipboard gave no data object.
        /// </summary>
        public override async Task<bool> GetTextDataPresentAsync()
        {
            return dataObject?.GetDataPresent(System.Windows.DataFormats.Text) ?? false;
        }
    }
}
