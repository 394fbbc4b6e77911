/*
 * Checks the Rules section of a problem file: rules read from the file, the formula language over
 * roster variables written as [employees][days][shifts] with an optional resource, and rules that
 * fail to parse. Load gives a shared roster in which E1 works D on days 0-2 and E2 works E on day
 * 3, which is what the formula cases count against.
 */
using System.IO;
using Rostering;
using Rostering2;

namespace RosterViewer.Tests.Constraints
{
    [Collection("AutoRoster engine")]
    public class RuleTests
    {
        /// <summary>
        /// The second rule's penalty is itself a formula, so it grows with E2's count of D and E
        /// shifts.
        /// </summary>
        private const string Rules =
            "<Rules><Rule penalty=\"4\" label=\"few\">[E1][0-6][D] &lt;= 1</Rule>" +
            "<Rule penalty=\"[E2][0-6][D,E] * 2 + 1\" label=\"some\">[E2][0-6][D,E] &gt;= 3</Rule></Rules>";

        /// <summary>
        /// The log comes back through the out parameter so that a caller can read the warnings.
        /// </summary>
        private static Roster Load(out StringWriter log)
        {
            log = RosterFiles.CaptureLog();
            return RosterFiles.Schedule(RosterFiles.Problem("", Rules), "E1:0D 1D 2D|E2:3E");
        }

        [Fact]
        public void RulesFromTheFileAreEvaluatedOnTheRoster()
        {
            Roster roster = Load(out _);
            Formula[] rules = roster.problem.Rules;

            Assert.Equal(2, rules.Length);
            Assert.Equal("few", rules[0].description);
            // E1 works 3 D, more than 1: broken, penalty 4.
            Assert.False(rules[0].Evaluate(roster));
            Assert.Equal(4.0, rules[0].Compute(roster));
            // E2 works 1 shift, fewer than 3: broken, penalty 1 * 2 + 1.
            Assert.False(rules[1].Evaluate(roster));
            Assert.Equal(3.0, rules[1].Compute(roster));
            Assert.Equal(7.0, roster.GetTotalPenalty(), 6);
        }

        [Theory]
        [InlineData("[E1][0-6][D] == 3", true)]
        [InlineData("[E1][0-6][D] > 3", false)]
        [InlineData("[E1][0-6][D] >= 3 AND [E1][0-6][D] < 4", true)]
        [InlineData("!([E1][0-6][D] == 3) || FALSE", false)]
        [InlineData("[E2][0-6][D,E] + [E1][0-6][D] == 4", true)]
        [InlineData("IF [E1][0-6][D] > 2 THEN FALSE ELSE TRUE", false)]
        [InlineData("IF [E1][0-6][D] > 5 THEN FALSE ELSE TRUE", true)]
        public void FormulaIsEvaluatedOnTheRosterVariables(string text, bool expected)
        {
            Roster roster = Load(out _);

            RuleNode node = ExpressionParser.ParseFormula(roster.problem, text);
            // Inside namespace RosterViewer.Tests.Constraints a bare Constraints would resolve to
            // that test namespace, so global:: reaches the engine's namespace.
            global::Constraints.NumberNode zero = (global::Constraints.NumberNode)ExpressionParser.ParseFormula(roster.problem, "0");

            Assert.IsAssignableFrom<global::Constraints.BoolNode>(node);
            // A zero penalty is enough, since only Evaluate is checked; for example, 1 E2 shift
            // plus 3 E1 D makes 4.
            Assert.Equal(expected, new Formula((global::Constraints.BoolNode)node, zero).Evaluate(roster));
        }

        [Fact]
        public void RuleOverAOneLetterResourceIsScored()
        {
            RosterFiles.CaptureLog();
            // Resource R counts 2 for each D.
            string problem = RosterFiles.Problem("", "<Rules><Rule penalty=\"4\">[E1][0-6][D][R] &lt;= 4</Rule></Rules>")
                .Replace("<Shift ID=\"D\">", "<Shift ID=\"D\"><Resources><Resource ID=\"R\">2</Resource></Resources>");

            // Resource R of D is 2 a shift: 3 D give 6, more than 4.
            Assert.Equal(4.0, RosterFiles.Schedule(problem, "E1:0D 1D 2D").GetTotalPenalty(), 6);
        }

        [Theory]
        [InlineData("[E1][0-6][D] >=", "Problem parsing")]
        [InlineData("IF [E1][0-6][D] > 2 TRUE", "THEN expression not found")]
        [InlineData("[E9][0-6][D] >= 1", "No valid employees in var")]
        [InlineData("[E1][0-6][X] >= 1", "No valid shifts in var")]
        [InlineData("[E1][0-6][D] / TRUE >= 1", "Use of boolean operands with '/' operator")]
        public void FaultyRuleIsReportedAndLeftOut(string text, string message)
        {
            StringWriter log = RosterFiles.CaptureLog();

            // Escape turns characters such as < and > into XML entities, so the formula survives
            // inside the Rule element.
            Roster faulty = new ScheduleLoader().TryParseProblem(RosterFiles.Problem("", "<Rules><Rule penalty=\"1\">" + System.Security.SecurityElement.Escape(text) + "</Rule></Rules>"));

            Assert.NotNull(faulty);
            // The broken rule is left out while the rest of the problem still loads.
            Assert.Empty(faulty.problem.Rules);
            Assert.Contains(message, log.ToString());
        }
    }
}
