/*
 * A one-value enum, Relative, in the PrimitiveUI namespace.
 */
namespace PrimitiveUI {
    public enum StrokeScaleMode {
        Relative
    }
}
