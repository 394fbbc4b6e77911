/*
 * Contract for a filter that reports a match and whether it is active.
 */
namespace Rostering
{
 public interface IFilter
{
 bool Matches();

 bool Active { get; }
}
}
