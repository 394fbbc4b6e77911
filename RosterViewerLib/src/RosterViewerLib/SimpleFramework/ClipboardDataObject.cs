using System.Threading.Tasks;

namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// What the host clipboard holds.
    /// </summary>
    public abstract class ClipboardDataObject
    {
        public abstract Task<bool> GetTextDataPresentAsync();
        public abstract Task<string> GetTextDataAsync();
    }
}
