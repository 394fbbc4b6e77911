/*
 * Abstracts a file: its name, folder, on-disk flag, existence check and a text reader.
 */
using System.IO;

namespace RosterViewerLib.SimpleFramework
{
    public interface IFile
    {
        string FileName { get; }
        bool OnDisk { get; }
        string DirectoryName { get; }
        StreamReader CreateStreamReader();
        bool Exists();
    }
}
