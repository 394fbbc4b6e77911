/*
 * Contract for a named report that builds text from a Roster, either synchronously or with
 * cancellation, and raises Changed events with RosterEventArgs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rostering
{
 public interface IRosterReport
{
 event EventHandler<RosterEventArgs> Changed;

 string Name { get; }

 long Version { get; }

 bool IsReady { get; set; }

 int Count { get; set; }

 IHandler State { get; set; }

 ManualResetEvent Gate { get; set; }

 string Build(Roster roster);
 Task<string> BuildAsync(Roster roster, CancellationToken token);
}
}
