/*
 * Declares a public status enum, an internal access-level enum, and a handler contract receiving a
 * name and a roster.
 */
namespace Rostering
{
    public enum StatusCode
    {
        Zero,
        One,
        Two,
        Three,
        Four
    }
    enum AccessLevel
    {
        None,
        Read,
        Write,
        Execute
    }
    public interface IHandler
    {
        void Handle(string name, Roster roster);
    }
}
