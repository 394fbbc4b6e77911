/*
 * Gets and sets single entries of Values by index; any range checking is left to Values itself.
 */
namespace Rostering2
{
	internal partial class PatternCache
	{
		internal unsafe partial struct InlineCounts
		{
			internal int Get(int index)
			{
				return this.Values[index];
			}

			internal void Set(int index, int value)
			{
				this.Values[index] = value;
			}
		}
	}
}
