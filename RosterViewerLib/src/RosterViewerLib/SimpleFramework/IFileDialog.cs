using System.Threading.Tasks;

namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// A file open or save dialog of the host. ShowDialog returns false when cancelled; Files holds
    /// the chosen files after it returns true.
    /// </summary>
    public interface IFileDialog
    {
        string Title { get; set; }
        string Filter { get; set; }
        int FilterIndex { get; set; }
        bool AddExtension { get; set; }
        bool RestoreDirectory { get; set; }
        bool Multiselect { get; set; }
        IFile[] Files { get; }
        Task<bool> ShowDialog();
    }
}
