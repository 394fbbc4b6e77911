/*
 * Declares twenty-six shift kinds, Shift00 through Shift25. Each value's number equals the two
 * digits in its name, so casting an int from zero to twenty-five gives the matching member.
 */
namespace App.Rules {
    internal enum ShiftKind {
        Shift00 = 0,
        Shift01 = 1,
        Shift02 = 2,
        Shift03 = 3,
        Shift04 = 4,
        Shift05 = 5,
        Shift06 = 6,
        Shift07 = 7,
        Shift08 = 8,
        Shift09 = 9,
        Shift10 = 10,
        Shift11 = 11,
        Shift12 = 12,
        Shift13 = 13,
        Shift14 = 14,
        Shift15 = 15,
        Shift16 = 16,
        Shift17 = 17,
        Shift18 = 18,
        Shift19 = 19,
        Shift20 = 20,
        Shift21 = 21,
        Shift22 = 22,
        Shift23 = 23,
        Shift24 = 24,
        Shift25 = 25,

    }
}
