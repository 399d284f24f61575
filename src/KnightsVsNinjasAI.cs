/*
 * Picks the next wander target inside a 150-unit box around the character, clipped to x −600..600
 * and y −320..320; at x 550, the x range is 400..600.
 */
using Microsoft.Xna.Framework;
using System;

namespace PlainSight
{
    public class KnightsVsNinjasAI : AI
    {
        protected override Vector2 GetNewLocation(Character c)
        {
            var length = 150;

            return Utility.GetRandomLocation(
                Math.Max(-600, (int)c.Position.X - length)
                , Math.Max(-320, (int)c.Position.Y - length)
                , Math.Min(600, (int)c.Position.X + length)
                , Math.Min(320, (int)c.Position.Y + length)
            );
        }
    }
}
