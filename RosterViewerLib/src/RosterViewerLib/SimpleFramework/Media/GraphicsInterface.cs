/*
 * Holds one shared IGraphicsInterface in a static field, null until assigned.
 */
namespace RosterViewerLib.SimpleFramework.Media
{
	public class GraphicsInterface
	{
		public static IGraphicsInterface Current = null;
	}
}
