/*
 * Carries one string as event data for standard EventArgs handlers; the text is set once by the
 * constructor and read through GetText.
 */
using System;
using System.Timers;
using LinProg;
using static Rostering2.ConditionExpression;

namespace BranchAndPrice {
    /// <inheritdoc />
    // 定义一个事件参数类型
    internal class TextEventArgs : EventArgs {
        private readonly string text;
        internal string GetText() {
            return text;
        }
        internal TextEventArgs(string text) {
            this.text = text;
        }
    }
}
