/*
 * Lets a long-running roster search poll for a stop request, a time limit and a label, and reset
 * its state.
 */
namespace Optimization
{
    public interface IRosterProgress
    {
        bool IsStopRequested();
        double GetTimeLimitSeconds();
        string GetLabel();
        void Reset();
    }
}
