/*
 * Integer rectangles stored as a top-left corner plus a size, with inclusive Right and Bottom
 * edges, plus extension methods that test point containment and overlap.
 */
namespace RLMap {
    public class IntRectangle {
        IntPoint corner;
        IntPoint size;

        public IntRectangle(int x, int y, int width, int height) {
            corner.X = x;
            corner.Y = y;
            size.X = width;
            size.Y = height;
        }
        public int X { get { return corner.X; } set { corner.X = value; } }
        public int Y { get { return corner.Y; } set { corner.Y = value; } }
        public int Width { get { return size.X; } set { size.X = value; } }
        public int Height { get { return size.Y; } set { size.Y = value; } }
        public int Top { get { return corner.Y; } }
        public int Left { get { return corner.X; } }
        /// <summary>
        /// Inclusive edge: a rectangle at x 55 with width 9 covers columns 55 through 63, so Right
        /// is 63, not 64.
        /// </summary>
        public int Right { get { return corner.X + size.X - 1; } }
        public int Bottom { get { return corner.Y + size.Y - 1; } }
    }
    public static class RectangleExtensions {
        /// <summary>
        /// Does a rectangle contain a point?
        /// </summary>
        public static bool Contains(this IntRectangle r, IntPoint p) {
            // Both ends are inclusive, matching Right and Bottom, so edge tiles count as inside.
            return p.X >= r.Left && p.X <= r.Right &&
                   p.Y >= r.Top && p.Y <= r.Bottom;

        }

        /// <summary>
        /// Do any of these rectangles intersect?
        /// </summary>
        public static bool Intersects(this IntRectangle r, IntRectangle b) {

            // Overlap holds when either rectangle contains a corner of the other, or in a cross.
            // For r spanning x 0..10, y 4..5 and b spanning x 4..5, y 0..10, no corner lies inside
            // the other, yet the first cross clause matches.
            return r.Contains(new IntPoint(b.Left, b.Top)) ||
                   r.Contains(new IntPoint(b.Left, b.Bottom)) ||
                   r.Contains(new IntPoint(b.Right, b.Top)) ||
                   r.Contains(new IntPoint(b.Right, b.Bottom)) ||
                   b.Contains(new IntPoint(r.Left, r.Top)) ||
                   b.Contains(new IntPoint(r.Left, r.Bottom)) ||
                   b.Contains(new IntPoint(r.Right, r.Top)) ||
                   b.Contains(new IntPoint(r.Right, r.Bottom)) ||
                   // a cross, where neither holds a corner of the other
                   (b.Left >= r.Left && b.Right <= r.Right && r.Top >= b.Top && r.Bottom <= b.Bottom) ||
                   (r.Left >= b.Left && r.Right <= b.Right && b.Top >= r.Top && b.Bottom <= r.Bottom);
        }
    }
}
