/*
 * Pairs one string key with one string value; both fields stay writable after construction.
 */
using LinProg;
using static Rostering2.ConditionExpression;

namespace BranchAndPrice {
    internal class NameValuePair {
        internal string Key;
        internal string Value;
        internal NameValuePair(string key, string value) {
            Key = key;
            Value = value;
        }
    }
}
