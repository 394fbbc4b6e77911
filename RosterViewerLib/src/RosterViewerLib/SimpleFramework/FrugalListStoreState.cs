/*
 * Store outcomes for a compact list: Success, or one of four storage sizes, from single item to
 * array.
 */
using System;
using RosterViewerLib.SimpleFramework.Media;
using RosterViewerLib.SimpleFramework.Input;

namespace RosterViewerLib.SimpleFramework
{
    enum FrugalListStoreState
    {
        Success,
        SingleItemList,
        ThreeItemList,
        SixItemList,
        Array,
    }
}
