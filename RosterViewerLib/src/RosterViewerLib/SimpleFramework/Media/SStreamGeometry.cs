namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// A geometry written once through the context Open returns; Close ends it.
    /// </summary>
    public abstract class SStreamGeometry : SGeometry
    {
        public abstract SStreamGeometryContext Open();
        public abstract void Close();
    }
}
