/*
 * Base for violation kinds: an equivalence test and a markup rendering.
 */
namespace Rostering2 {
	internal abstract class Violation {
		internal abstract bool IsEquivalentTo(Violation other);

		internal abstract string ToMarkup();
	}
}
