/*
 * A pair of grid coordinates, usable as a dictionary key: equal when X and Y match, and hashed as
 * X * 7919 + Y.
 */
namespace RLMap {
    public struct IntPoint : System.IEquatable<IntPoint> {
        public IntPoint(int x, int y) {
            X = x;
            Y = y;
        }
        public int X { get; set; }
        public int Y { get; set; }
        public bool Equals(IntPoint other) {
            return X == other.X && Y == other.Y;
        }
        public override int GetHashCode() {
            return X * 7919 + Y;
        }
    }
}
