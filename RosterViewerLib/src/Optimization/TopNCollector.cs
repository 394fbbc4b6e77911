/*
 * Keeps up to a fixed number of commands with the lowest GetCategory(), breaking ties by the
 * lowest GetScore(), and tracks both the best entry and the current worst entry. Callers ask
 * CanAccept with a candidate's score pair, then call Offer. Offer appends while there is room, and
 * once full overwrites the worst slot and rescans for the new worst. SortItems orders the kept
 * items only on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Optimization
{
    /// <summary>
    /// Immutable bundle of scan settings fixed at construction; the collector below does not read
    /// it.
    /// </summary>
    internal class ScanOptions
    {
        internal readonly bool Enabled;
        internal readonly double Weight;
        internal readonly int Limit;
        internal readonly int Offset;
        internal readonly string Label;
        internal ScanOptions(bool enabled, double weight, int limit, int offset, string label)
        {
            this.Enabled = enabled;
            this.Weight = weight;
            this.Limit = limit;
            this.Offset = offset;
            this.Label = label;
        }
    }
    internal class TopNCollector
    {
        internal List<ICommand> Items;
        /// <summary>
        /// Stays -1 until the first item is added, after which it always points at the entry with
        /// the largest category and score.
        /// </summary>
        private int worstIndex = -1;
        private int capacity;
        private double worstTie;
        private double worstScore;
        /// <summary>
        /// The best pair only ever improves, so it survives the eviction of other entries.
        /// </summary>
        internal double BestTie;
        internal int BestScore;
        internal int Reserved;
        internal TopNCollector(int capacity)
        {
            this.Items = new List<ICommand>();
            this.capacity = capacity;
        }
        internal void SortItems()
        {
            // Items stay in arrival and replacement order until this is called, using
            // ICommand.Compare.
            this.Items.Sort(delegate(ICommand a, ICommand b)
            {
                return ICommand.Compare(a, b);
            });
        }
        /// <summary>
        /// A full collector accepts only a strictly better pair: with worst (2, 0.3),
        /// CanAccept(0.1, 2) is true but CanAccept(0.3, 2) is false.
        /// </summary>
        internal bool CanAccept(double tie, int score = 0)
        {
            if (this.capacity <= 0) return false;
            if (this.Items.Count < this.capacity) return true;
            if (score < this.worstScore || (score == this.worstScore && tie < this.worstTie)) return true;
            return false;
        }
        /// <summary>
        /// When full, the worst entry is overwritten without comparison, so callers gate this with
        /// CanAccept first.
        /// </summary>
        internal void Offer(ICommand candidate)
        {
            if ((this.Items.Count == 0) || (candidate.GetCategory() < this.BestScore) || ((candidate.GetCategory() == this.BestScore) && (candidate.GetScore() < this.BestTie)))
            {
                this.BestScore = candidate.GetCategory();
                this.BestTie = candidate.GetScore();
            }
            if (this.Items.Count < this.capacity)
            {
                this.Items.Add(candidate);
                // The first item is the worst by default; later ones take over only if strictly
                // larger.
                if ((this.Items.Count == 1) || (candidate.GetCategory() > this.worstScore) || ((candidate.GetCategory() == this.worstScore) && (candidate.GetScore() > this.worstTie)))
                {
                    this.worstScore = candidate.GetCategory();
                    this.worstTie = candidate.GetScore();
                    this.worstIndex = this.Items.Count - 1;
                }
            }
            else
            {
                this.Items[this.worstIndex] = candidate;
                this.worstTie = candidate.GetScore();
                this.worstScore = candidate.GetCategory();
                // The new entry may not be the new worst, so every entry is rescanned. The largest
                // GetCategory(), then the largest GetScore() on a tie, becomes the worst.
                for (int i = 0; i < this.Items.Count; i++)
                {
                    ICommand item = this.Items[i];
                    if ((item.GetCategory() > this.worstScore) || ((item.GetCategory() == this.worstScore) && (item.GetScore() > this.worstTie)))
                    {
                        this.worstIndex = i;
                        this.worstTie = item.GetScore();
                        this.worstScore = item.GetCategory();
                    }
                }
            }
        }
    }
}
