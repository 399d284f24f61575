/*
 * Stores a rectangle as four float edges, taken in top, left, bottom, right order, and offers a
 * point test and a conversion to an integer Rectangle.
 */
using Microsoft.Xna.Framework;

namespace PlainSight
{
    // A rectangle with float edges.
    public class FRect
    {
        public float Top { get; private set; }
        public float Left { get; private set; }
        public float Bottom { get; private set; }
        public float Right { get; private set; }

        public FRect(float top, float left, float bottom, float right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public bool Contains(Vector2 point)
        {
            // Edges are inclusive, so a point on the border counts as inside.
            return point.X >= Left && point.X <= Right && point.Y >= Top && point.Y <= Bottom;
        }

        public Rectangle ToRectangle()
        {
            // Casts truncate, e.g. Left 2.7 and Right 10.2 give X 2 and Width 7.
            return new Rectangle((int)Left, (int)Top, (int)(Right - Left), (int)(Bottom - Top));
        }
    }
}
