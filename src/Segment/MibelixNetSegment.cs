/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace Segment {
    public class MibelixNetSegment {
        public MibelixNetSegment () {
        }
    }
}
