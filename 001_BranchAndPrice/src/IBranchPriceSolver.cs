namespace BranchAndPrice
{
    /// <summary>
    /// Contract for branch-and-price solvers: solve a pattern model, report status text, and
    /// support stop requests.
    /// </summary>
    interface IBranchPriceSolver
    {
        NameValuePair Solve(A.PatternModel p0);

        [System.Runtime.CompilerServices.SpecialName]
        string Name();

        [System.Runtime.CompilerServices.SpecialName]
        bool IsStopRequested();

        [System.Runtime.CompilerServices.SpecialName]
        void SetStopRequested(bool p0);

        [System.Runtime.CompilerServices.SpecialName]
        void AddStatusHandler(System.EventHandler<TextEventArgs> p0);

        [System.Runtime.CompilerServices.SpecialName]
        void RemoveStatusHandler(System.EventHandler<TextEventArgs> p0);
    }
}
