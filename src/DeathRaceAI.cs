/*
 * Moves racers only rightward, in random hops. When the option allows, each racer also gets an x
 * threshold. Past it, Update overrides the base behaviour every frame and sends the racer running
 * right.
 */
using Microsoft.Xna.Framework;
using System;

namespace PlainSight
{
    public class DeathRaceAI : AI
    {
        public int RunPosition;

        public override void Reset()
        {
            base.Reset();
            MinWaitTime = 1000;
            MaxWaitTime = 10000;
            // Without the option, 10000 stays as the threshold.
            RunPosition = 10000;

            if (Globals.OptionDeathRaceAICanRun)
            {
                RunPosition = Utility.RandomInt(100, 900);
            }
        }

        protected override Vector2 GetNewLocation(Character c)
        {
            var vec = Vector2.Zero;

            // No walking. Some combination of:
            // - Quick dash of various distances to the right
            // - Jump far to the right
            // - Dashing left is not allowed
            // Longer distance moves are relatively rare

            switch (Utility.Random.Next(0, 10))
            {
                // Random.Next's upper bound is exclusive, so the switch draws 0 to 9. One in ten
                // is a 150 to 299 jump, three in ten a 50 to 99 dash, and six in ten a 10 to 74
                // dash.
                case 9: // Jump far
                    vec = new Vector2(Utility.Random.Next(150, 300), 0);
                    break;
                case 8: // Dash medium distance right
                case 7:
                case 6:
                    vec = new Vector2(Utility.Random.Next(50, 100), 0);
                    break;
                case 5: // Dash short distance right
                case 4:
                case 3:
                case 2:
                case 1:
                case 0:
                    vec = new Vector2(Utility.Random.Next(10, 75), 0);
                    break;
            }
            

            return c.Position + vec;
        }

        public override void Update(GameTime gameTime, Character c)
        {
            base.Update(gameTime, c);

            // If we've passed the run position, run!
            if (c.Position.X > RunPosition)
            {
                // The target is re-aimed 10000 units ahead every frame, so it is never reached and
                // the racer keeps running at 1.2 times speed.
                TargetLocation = c.Position + new Vector2(10000, 0);
                CurrentAIState = AIState.MovingToLocation;
                c.CurrentCharacterState = Character.CharacterState.Moving;
                c.VelocityFactor = DeathRaceGameplayScreen.RunSpeed;
            }
        }
    }
}
