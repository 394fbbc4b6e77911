using LinProg;

namespace RosterViewer.Tests.LinProg
{
    public class ClpTests
    {
        const int Optimal = 0, PrimalInfeasible = 1;

        // Master LP built as ColumnGenerationSolver does it: one group row (= 1), one cover row (>= 1),
        // two patterns and a slack column added closed from a CoinBuild, the slack then opened.
        //   min 4 xa + 2 xb + 10 s   s.t.  xa + xb = 1,  2 xa + s >= 1
        // Optimum xa = xb = 0.5, objective 3, duals (2, 1).
        static ClpSimplex MasterProblem()
        {
            ClpSimplex model = new ClpSimplex();
            model.resize(2, 0);
            model.setLogLevel(0);
            model.setRowLower(0, 1);
            model.setRowUpper(0, 1);
            model.setRowLower(1, 1);
            model.setRowUpper(1, Clp.COIN_DBL_MAX);
            CoinBuild build = new CoinBuild();
            build.addColumn(2, new[] { 0, 1 }, new[] { 1.0, 2.0 }, 0, 1, 4);
            build.addColumn(1, new[] { 0 }, new[] { 1.0 }, 0, 1, 2);
            build.addColumn(1, new[] { 1 }, new[] { 1.0 }, 0, 0, 0);
            model.addColumns(build);
            model.setObjectiveCoefficient(2, 10);
            model.setColumnUpper(2, Clp.COIN_DBL_MAX);
            return model;
        }

        [Fact]
        public void MasterProblemGivesOptimumAndDualsAndResolvesAfterAColumnIsDeleted()
        {
            ClpSimplex model = MasterProblem();
            model.primal();
            Assert.Equal(Optimal, model.status());
            Assert.Equal(3, model.getObjValue(), 6);
            Assert.Equal(new[] { 0.5, 0.5, 0 }, model.getColSolution().Select(v => Math.Round(v, 6)));
            Assert.Equal(new[] { 2.0, 1.0 }, model.getRowPrice().Select(v => Math.Round(v, 6)));

            // A cheaper pattern covering the row takes over; deleting it restores the first optimum.
            model.addColumn(2, new[] { 0, 1 }, new[] { 1.0, 1.0 }, 0, 1, 2.5);
            model.primal();
            Assert.Equal(Optimal, model.status());
            Assert.Equal(2.5, model.getObjValue(), 6);
            Assert.Equal(1, model.getColSolution()[3], 6);

            model.deleteColumns(1, new[] { 3 });
            model.primal();
            Assert.Equal(Optimal, model.status());
            Assert.Equal(3, model.numberColumns());
            Assert.Equal(3, model.getObjValue(), 6);
            Assert.Equal(new[] { 2.0, 1.0 }, model.getRowPrice().Select(v => Math.Round(v, 6)));
            model.Dispose();
        }

        [Fact]
        public void InfeasibleProblemReportsPrimalInfeasibleStatus()
        {
            // The slack stays closed (0..0), so the cover row cannot reach 3 with xa <= 1.
            ClpSimplex model = MasterProblem();
            model.setColumnUpper(2, 0);
            model.setRowLower(1, 3);
            model.primal();
            Assert.Equal(PrimalInfeasible, model.status());
            Assert.True(model.isProvenPrimalInfeasible());
            model.Dispose();
        }
    }
}
