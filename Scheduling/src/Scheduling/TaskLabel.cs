namespace Scheduling {
    /// <summary>
    /// Sent through Format.A to produce a row's Color.
    /// </summary>
    internal enum TaskLabel {
        Assigned = 0,
        Unassigned = 1,
    }

    /// <summary>
    /// Report rows always use Highlight.
    /// </summary>
    internal enum TaskCategory {
        Neutral = 0,
        Warning = 1,
        Highlight = 2,
    }
}
