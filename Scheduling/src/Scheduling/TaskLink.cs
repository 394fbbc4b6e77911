/*
 * Links a list of time blocks into one chain. The constructor calls
 * ScheduleSolution.SortShiftsByStart on the list, then stamps each block with this link and its
 * position, and records the first and last blocks' Index values as StartPeriod and EndPeriod.
 */
using System;

namespace Scheduling {
    using System.Collections.Generic;

    internal class TaskLink {
        internal List<TimeBlock> Blocks;
        internal readonly int StartPeriod;
        internal readonly int EndPeriod;
        private string label;

        internal String GetLabel() {
            return label;
        }

        private void SetLabel(string value) {
            label = value;
        }

        public TaskLink(List<TimeBlock> blocks, String label) {
            Blocks = blocks;
            SetLabel(label);
            ScheduleSolution.SortShiftsByStart(blocks);
            for (int position = 0; position < blocks.Count; position++) {
                TimeBlock block = blocks[position];
                block.GetCrew = this;
                block.LinkPosition = position;
            }

            // An empty list throws here, since blocks[0] does not exist.
            StartPeriod = blocks[0].Index;
            EndPeriod = blocks[blocks.Count - 1].Index;
        }
    }
}
