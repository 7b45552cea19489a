/*
 * Two-value choice of horizontal image placement: left or right.
 */
namespace RennoVio {
    public enum ImageAlignment {
        Left,
        Right
    }
}
