using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace PlainSight
{
    // A grace period on letting go of the controller stick, for the same reason MoveKeyFilter
    // holds a diagonal: a stick released from a direction passes through neighbouring readings
    // on its way home. Within the grace period a weaker reading keeps the held direction, scaled
    // to its own length; a strong enough change is taken as a real turn.
    internal class MoveStickFilter
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        private const double GraceSeconds = 0.075;

        // Below this fraction of the held reading, within the grace period, is the stick rolling
        // home; anything else is taken as it is.
        private const float ComingHomeRatio = 0.9f;

        private Vector2 HeldDirection;
        private float HeldLength;
        private double HoldUntil;

        public Vector2 Filter(Vector2 stick)
        {
            float length = stick.Length();
            if (length <= 0)
            {
                HeldLength = 0;
                return stick;
            }

            double now = Clock.Elapsed.TotalSeconds;
            if (HeldLength > 0 && length < HeldLength * ComingHomeRatio && now < HoldUntil)
            {
                return HeldDirection * length;
            }

            HeldDirection = stick / length;
            HeldLength = length;
            HoldUntil = now + GraceSeconds;
            return stick;
        }
    }
}
