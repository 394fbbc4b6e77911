/*
 * Root of rule trees: every node can compile itself into an expression over p and add its terms to
 * a pool.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Rostering;

namespace Rostering2
{
	abstract class RuleNode
	{
		internal abstract void CollectTerms(List<SchedulePattern> pool);

		internal abstract Expression BuildExpression(ParameterExpression p);
	}
}
