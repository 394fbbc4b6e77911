namespace Scheduling
{
    /// <summary>
    /// A minimum or maximum limit on worked time for one day, or for every day without its own
    /// limit when DayIndex is negative.
    /// </summary>
    internal class LengthConstraint : App.Rules.ConstraintResultBase
    {
        #region Public Properties
        internal double Limit
        {
            get;
            set;
        }

        internal TaskLabel LimitKind
        {
            get;
            set;
        }

        internal int DayIndex
        {
            get;
            set;
        }

        internal bool IsHard
        {
            get;
            set;
        }
        #endregion

        #region Public Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LengthConstraint"/> class.        
        /// </summary>
        /// <param name="dayIndex">
        /// The day index, or a negative value for all days without a specific constraint.
        /// </param>
        /// <param name="valueToTest">
        /// The value To Test.
        /// </param>
        /// <param name="maxOrMin">
        /// The max Or Min.
        /// </param>
        /// <param name="penaltyCost">
        /// The penalty Cost.
        /// </param>
        /// <param name="category">
        /// The penalty function.
        /// </param>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="internalConstraint">
        /// Whether the constraint is hard.
        /// </param>
        internal LengthConstraint(int dayIndex, double valueToTest, TaskLabel maxOrMin, double penaltyCost, TaskCategory category, string source, bool internalConstraint)
        {
            this.DayIndex = dayIndex;
            this.Weight = penaltyCost;
            this.Function = category;
            this.Limit = valueToTest;
            this.Label = source;
            this.LimitKind = maxOrMin;
            this.IsHard = internalConstraint;
        }
        /// <summary>
        /// Returns a separate copy so that per-employee state can hold its own constraint objects.
        /// </summary>
        internal LengthConstraint Clone()
        {
            return new LengthConstraint(this.DayIndex, this.Limit, this.LimitKind, this.Weight, this.Function, this.Label, this.IsHard);
        }
        #endregion
    }
}
