/*
 * Contract for a roster search that scores a roster and returns its findings in a TopNCollector
 * for a given limit. It can run synchronously or as a cancellable task, be switched on or off, and
 * report progress to attached handlers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rostering;

namespace Optimization
{
    internal interface ISearchSource
    {
        TopNCollector Evaluate(Roster roster, int limit);
        Task<TopNCollector> EvaluateAsync(Roster roster, int limit, CancellationToken cancellationToken);
        bool IsEnabled();
        void SetEnabled(bool enabled);
        void AddProgressHandler(EventHandler<RosterEventArgs> handler);
        void RemoveProgressHandler(EventHandler<RosterEventArgs> handler);
    }
}
