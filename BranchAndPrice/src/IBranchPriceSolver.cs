/*
 * Defines a solver that solves a roster, names itself, stops on request and reports status.
 */
namespace BranchAndPrice
{
    interface IBranchPriceSolver
    {
        NameValuePair Solve(Rostering.Roster p0);

        string Name { get; }

        bool IsStopRequested { get; set; }

        event System.EventHandler<TextEventArgs> Status;
    }
}
