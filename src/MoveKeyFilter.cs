using System.Diagnostics;

namespace PlainSight
{
    // Keyboard counterpart of MoveStickFilter: two keys pressed or released for a diagonal rarely
    // change on the same frame, so for a short while after a diagonal a single one of its keys
    // still reads as the whole diagonal.
    internal class MoveKeyFilter
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        // The same grace period as the stick's.
        private const double GraceSeconds = 0.075;

        // Bit weights chosen so the diagonals are bitwise unions of their axes.
        private const int Up = 1;
        private const int Down = 2;
        private const int Left = 4;
        private const int Right = 8;

        private int HeldDiagonal;
        private double ExtendUntil;

        public MoveKeys Filter(bool up, bool down, bool left, bool right)
        {
            int raw = (up ? Up : 0) | (down ? Down : 0) | (left ? Left : 0) | (right ? Right : 0);

            if (IsDiagonal(raw))
            {
                HeldDiagonal = raw;
                ExtendUntil = Clock.Elapsed.TotalSeconds + GraceSeconds;
            }
            else if (HeldDiagonal != 0 && raw != 0 && (raw & HeldDiagonal) == raw)
            {
                // A single component of the held diagonal: inside the grace period the diagonal
                // stands; after it, the single key is taken as it is.
                if (Clock.Elapsed.TotalSeconds < ExtendUntil)
                {
                    raw = HeldDiagonal;
                }
                else
                {
                    HeldDiagonal = 0;
                }
            }
            else
            {
                HeldDiagonal = 0;
            }

            MoveKeys keys;
            keys.Up = (raw & Up) != 0;
            keys.Down = (raw & Down) != 0;
            keys.Left = (raw & Left) != 0;
            keys.Right = (raw & Right) != 0;
            return keys;
        }

        private static bool IsDiagonal(int mask)
        {
            bool vertical = (mask & (Up | Down)) == Up || (mask & (Up | Down)) == Down;
            bool horizontal = (mask & (Left | Right)) == Left || (mask & (Left | Right)) == Right;
            return vertical && horizontal;
        }
    }
}
