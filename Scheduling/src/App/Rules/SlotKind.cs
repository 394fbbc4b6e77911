/*
 * Declares twenty-six slot kinds, Slot00 through Slot25. Each value's number equals the digits in
 * its name, so the ints zero to twenty-five map one-to-one onto members.
 */
namespace App.Rules {
    internal enum SlotKind {
        Slot00 = 0,
        Slot01 = 1,
        Slot02 = 2,
        Slot03 = 3,
        Slot04 = 4,
        Slot05 = 5,
        Slot06 = 6,
        Slot07 = 7,
        Slot08 = 8,
        Slot09 = 9,
        Slot10 = 10,
        Slot11 = 11,
        Slot12 = 12,
        Slot13 = 13,
        Slot14 = 14,
        Slot15 = 15,
        Slot16 = 16,
        Slot17 = 17,
        Slot18 = 18,
        Slot19 = 19,
        Slot20 = 20,
        Slot21 = 21,
        Slot22 = 22,
        Slot23 = 23,
        Slot24 = 24,
        Slot25 = 25,

    }
}
