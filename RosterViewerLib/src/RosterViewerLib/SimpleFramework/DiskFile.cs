/*
 * Wraps a path for the IFile interface: reading opens a StreamReader on the path, File.Exists
 * checks whether the file exists, and Path.GetDirectoryName gives the folder.
 */
using System.IO;

namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// A file on disk, by path.
    /// </summary>
    public class DiskFile : IFile
    {
        public DiskFile(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }

        public bool OnDisk => true;

        public string DirectoryName => Path.GetDirectoryName(FileName);

        public StreamReader CreateStreamReader()
        {
            return new StreamReader(FileName);
        }

        public bool Exists()
        {
            return File.Exists(FileName);
        }
    }
}
