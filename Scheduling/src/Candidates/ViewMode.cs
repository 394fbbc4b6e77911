/*
 * Declares two view modes, Default as zero and Extended as one.
 */
namespace Candidates {
    public enum ViewMode {
        Default = 0,
        Extended = 1,
    }
}
