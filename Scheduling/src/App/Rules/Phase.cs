/*
 * Declares the rule phases Start, Middle and End, numbered zero to two.
 */
namespace App.Rules {
    internal enum Phase {
        Start = 0,
        Middle = 1,
        End = 2,
    }
}
