/*
 * Picks wander targets around CircleCenter within half the radius, capped at 600, then forces them
 * inside the arena.
 */
using Microsoft.Xna.Framework;
using System;
namespace PlainSight
{
    public class NinjaBattlegroundsAI : AI
    {
        public Vector2 CircleCenter;
        public int Radius;
        private Random rand;

        public NinjaBattlegroundsAI()
        {
            rand = new Random();
        }

        protected override Vector2 GetNewLocation(Character c)
        {
            var v = Utility.GetRandomLocation(CircleCenter, Math.Min(Radius / 2, 600));
            if (v.X < -600)
            {
                v.X = -600;
            }
            if (v.X > 600)
            {
                v.X = 600;
            }
            if (v.Y < -320)
            {
                // An out-of-range y is pulled 0 to 49 units inside the edge rather than onto it;
                // for example, −400 becomes −320 to −271.
                v.Y = -320 + (int)(rand.NextDouble() * 50);
            }
            if (v.Y > 320)
            {
                v.Y = 320 - (int)(rand.NextDouble() * 50);
            }
            return v;
        }
    }
}
