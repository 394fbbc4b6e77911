/*
 * Abstract base for rule nodes that produce a boolean for a roster through Test.
 */
using System.Linq.Expressions;
using Rostering;
using Rostering2;

namespace Constraints
{
	abstract class BoolNode : RuleNode
	{
		internal abstract bool Test(Roster p);
	}
}
